// Stand-in for the Xamarin.Forms.Maps package: positions, distances and map regions.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        /// <summary>Latitude is held to -90..90 and longitude wrapped into -180..180.</summary>
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90), 90);
            // Longitude wraps here, so 190 gives -170 and 180 gives -180, unlike
            // Xamarin.Forms.Maps, which clamps it to -180..180.
            var wrapped = (longitude + 180) % 360;
            Longitude = (wrapped < 0 ? wrapped + 360 : wrapped) - 180;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }

    public sealed class MapSpan
    {
        // A degree of latitude is the earth's circumference over 360.
        const double KilometersPerDegree = 40075.0 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(latitudeDegrees, 180);
            LongitudeDegrees = Math.Min(longitudeDegrees, 360);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>A region reaching radius from center every way: degrees of longitude shrink towards the poles.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitude = 2 * radius.Kilometers / KilometersPerDegree;
            var cos = Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, latitude, latitude / cos);
        }
    }
}
