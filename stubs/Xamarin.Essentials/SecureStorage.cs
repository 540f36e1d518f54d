// Stand-in for the Xamarin.Essentials package: SecureStorage, kept in the device folder.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        const string Store = "securestorage.json";

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(DeviceStorage.Use(Store, v => (v.TryGetValue(key, out var value) ? value : null, false)));

        public static Task SetAsync(string key, string value)
        {
            // A null value is stored here, unlike Xamarin.Essentials, which throws
            // ArgumentNullException for a null value.
            DeviceStorage.Use(Store, v => { v[key] = value; return (true, true); });
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => DeviceStorage.Use(Store, v => { var had = v.Remove(key); return (had, had); });
    }
}
