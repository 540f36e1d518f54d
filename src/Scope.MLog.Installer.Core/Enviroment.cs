/*
 * Keeps the selected server environment and looks up its API and login addresses. The lookup table
 * is read once, when the class is first used, from the embedded resource enviroments.json. Current
 * starts as Live, and SetEnviroment switches it. API and LOGIN_API follow the switch on their next
 * read.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Scope.MLog.Installer.Core
{
    /// <summary>
    /// The environment in use and its addresses, read from enviroments.json that ships with Core.
    /// </summary>
    public static class Enviroment
    {
        class Addresses
        {
            public string API { get; set; }
            public string LOGIN_API { get; set; }
        }

        static readonly Dictionary<Enviroments, Addresses> addresses = Load();

        public static Enviroments Current { get; private set; } = Enviroments.Live;
        /// <summary>
        /// The indexer throws KeyNotFoundException when the resource has no entry for Current.
        /// </summary>
        public static string API => addresses[Current].API;
        public static string LOGIN_API => addresses[Current].LOGIN_API;

        public static void SetEnviroment(Enviroments enviroment) => Current = enviroment;

        static Dictionary<Enviroments, Addresses> Load()
        {
            using (var stream = typeof(Enviroment).Assembly.GetManifestResourceStream("enviroments.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<Dictionary<Enviroments, Addresses>>(reader.ReadToEnd());
            }
        }
    }
}
