// Stand-in for the Xamarin.Essentials package: Preferences, kept in the device folder.
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string Store = "preferences.json";

        public static bool ContainsKey(string key) => DeviceStorage.Use(Store, v => (v.ContainsKey(key), false));

        public static void Remove(string key) => DeviceStorage.Use(Store, v => { var had = v.Remove(key); return (had, had); });

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Read(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) => int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Write(key, value);

        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        static string Read(string key) => DeviceStorage.Use(Store, v => (v.TryGetValue(key, out var value) ? value : null, false));

        // Like the device, a null value removes the key.
        static void Write(string key, string value) => DeviceStorage.Use(Store, v =>
        {
            if (value == null) v.Remove(key); else v[key] = value;
            return (true, true);
        });
    }
}
