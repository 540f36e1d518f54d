// Stand-in for the Xamarin.Essentials package: locations, the geocoder (it resolves only the addresses a person gives
// it in the JSON file named by MLOG_GEOCODER, an object of address text -> [latitude, longitude]; with no file, or an
// address not in it, it answers nothing) and the maps app (opening it is written to standard output).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            var file = Environment.GetEnvironmentVariable("MLOG_GEOCODER");
            var known = string.IsNullOrEmpty(file)
                ? new Dictionary<string, double[]>()
                : JsonConvert.DeserializeObject<Dictionary<string, double[]>>(File.ReadAllText(file));
            return Task.FromResult(known.FirstOrDefault(k => k.Key.Trim().Equals(address.Trim(), StringComparison.OrdinalIgnoreCase)).Value is double[] at
                ? new[] { new Location(at[0], at[1]) }.AsEnumerable()
                : Enumerable.Empty<Location>());
        }
    }

    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "[maps] open {0},{1} mode {2}",
                location.Latitude, location.Longitude, options?.NavigationMode ?? NavigationMode.None));
            return Task.CompletedTask;
        }
    }
}
