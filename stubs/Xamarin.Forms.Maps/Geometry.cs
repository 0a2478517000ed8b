// Stand-in for Xamarin.Forms.Maps' geometry: Position, Distance and MapSpan, computed on a spherical earth.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90d), 90d);
            Longitude = longitude;
            // An out-of-range longitude wraps here (190 gives -170), while Xamarin.Forms.Maps
            // clamps it (190 gives 180).
            if (longitude < -180 || longitude > 180)
                Longitude = ((longitude + 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        public override bool Equals(object obj) => obj is Position p && Equals(p);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        public static bool operator ==(Position a, Position b) => a.Equals(b);
        public static bool operator !=(Position a, Position b) => !a.Equals(b);
        public override string ToString() => FormattableString.Invariant($"{Latitude:0.######},{Longitude:0.######}");
    }

    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerMile = 1609.344;
        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Kilometers => Meters / 1000;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);


        public bool Equals(Distance other) => Meters.Equals(other.Meters);
        public override bool Equals(object obj) => obj is Distance d && Equals(d);
        public override int GetHashCode() => Meters.GetHashCode();
        public static bool operator ==(Distance a, Distance b) => a.Equals(b);
        public static bool operator !=(Distance a, Distance b) => !a.Equals(b);
    }

    public sealed class MapSpan
    {
        internal const double EarthRadiusMeters = 6371008.8;
        const double MetersPerDegree = EarthRadiusMeters * Math.PI / 180;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.0e-6), 90);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.0e-6), 180);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half the shorter side of the span.</summary>
        public Distance Radius => new Distance(Math.Min(LatitudeDegrees * MetersPerDegree,
            LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180)) / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = radius.Meters / MetersPerDegree;
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }

        public override bool Equals(object obj) => obj is MapSpan s && s.Center == Center
            && s.LatitudeDegrees.Equals(LatitudeDegrees) && s.LongitudeDegrees.Equals(LongitudeDegrees);
        public override int GetHashCode() => Center.GetHashCode() ^ LatitudeDegrees.GetHashCode() ^ LongitudeDegrees.GetHashCode();
    }
}
