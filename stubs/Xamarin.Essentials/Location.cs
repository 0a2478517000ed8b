// Stand-in for Xamarin.Essentials Location, Geolocation and Geocoding: positions and places from the device file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }

    public enum AltitudeReferenceSystem { Unspecified, Terrain, Ellipsoid, Geoid, Surface }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class Location
    {
        public Location() => Timestamp = DateTimeOffset.UtcNow;

        public Location(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
        public double? VerticalAccuracy { get; set; }
        public bool ReducedAccuracy { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public bool IsFromMockProvider { get; set; }
        public AltitudeReferenceSystem AltitudeReferenceSystem { get; set; }

        /// <summary>Great-circle (haversine) distance, as the other stand-ins measure it.</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            if (locationStart == null) throw new ArgumentNullException(nameof(locationStart));
            if (locationEnd == null) throw new ArgumentNullException(nameof(locationEnd));
            var km = Geo.Meters(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude) / 1000;
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest() { }
        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) : this(accuracy) => Timeout = timeout;
        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>
    /// The fix is the device-file object "location" (latitude, longitude, optional altitude, accuracy, speed, course);
    /// no "location" means no fix (null). "locationEnabled": false means location services are off.
    /// </summary>
    public static class Geolocation
    {
        /// <summary>
        /// The request's accuracy and timeout are ignored and the same fix comes back at once,
        /// while Xamarin.Essentials waits up to Timeout for a fix of the desired accuracy.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            Task.FromResult(cancelToken.IsCancellationRequested ? null : Fix());

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());

        static Location Fix()
        {
            Permissions.EnsureGranted<Permissions.LocationWhenInUse>();
            if (!DeviceFile.Get("locationEnabled", true))
                throw new FeatureNotEnabledException("Location services are not enabled on the device.");
            if (!(DeviceFile.Root["location"] is JObject fix) || fix["latitude"] == null || fix["longitude"] == null)
                return null;
            return new Location((double)fix["latitude"], (double)fix["longitude"])
            {
                Altitude = (double?)fix["altitude"],
                Accuracy = (double?)fix["accuracy"],
                Speed = (double?)fix["speed"],
                Course = (double?)fix["course"],
                AltitudeReferenceSystem = fix["altitude"] != null ? AltitudeReferenceSystem.Ellipsoid : AltitudeReferenceSystem.Unspecified
            };
        }
    }

    public class Placemark
    {
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
    }

    /// <summary>
    /// Reverse geocoding over the device-file list "places": the places within "geocodingRadiusKm" (default 50)
    /// of the point, nearest first.
    /// </summary>
    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location)
        {
            if (location == null) throw new ArgumentNullException(nameof(location));
            var radius = DeviceFile.Get("geocodingRadiusKm", 50d);
            var places = DeviceFile.Places
                .Select(p => (place: ToPlacemark(p),
                    km: Location.CalculateDistance(location, new Location((double)p["latitude"], (double)p["longitude"]), DistanceUnits.Kilometers)))
                .Where(p => p.km <= radius)
                .OrderBy(p => p.km)
                .Select(p => p.place)
                .ToList();
            return Task.FromResult<IEnumerable<Placemark>>(places);
        }

        static Placemark ToPlacemark(JObject p) => new Placemark
        {
            FeatureName = (string)p["featureName"] ?? (string)p["name"],
            CountryCode = (string)p["countryCode"],
            CountryName = (string)p["countryName"],
            Thoroughfare = (string)p["thoroughfare"],
            SubThoroughfare = (string)p["subThoroughfare"],
            Locality = (string)p["locality"],
            AdminArea = (string)p["adminArea"]
        };
    }
}
