// Stand-in for the Xamarin.Essentials package: the app's folders, inside the device folder.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => Folder("cache");

        public static string AppDataDirectory => Folder("data");

        static string Folder(string name)
        {
            var path = DeviceStorage.PathOf(name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
