// Stand-in for the Xamarin.Essentials package (not a real device): where this device keeps its storage.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The folder that holds everything the device stores. MLOG_DEVICE_DIR points it elsewhere;
    /// a test or the phone stand-in may set Folder before the app starts.
    /// </summary>
    public static class DeviceStorage
    {
        static readonly object sync = new object();

        public static string Folder { get; set; } =
            Environment.GetEnvironmentVariable("MLOG_DEVICE_DIR") ?? Path.Combine(AppContext.BaseDirectory, "device");

        internal static string PathOf(string name)
        {
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, name);
        }

        /// <summary>
        /// Reads a store, lets change alter it, and writes it back when change returns true.
        /// </summary>
        internal static T Use<T>(string store, Func<Dictionary<string, string>, (T result, bool changed)> change)
        {
            lock (sync)
            {
                var path = PathOf(store);
                var values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                var (result, changed) = change(values);
                if (changed)
                {
                    File.WriteAllText(path, JsonConvert.SerializeObject(values));
                }
                return result;
            }
        }
    }
}
