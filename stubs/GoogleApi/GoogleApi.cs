// Stand-in for GoogleApi's entry points (GoogleMaps.Directions, GoogleMaps.Geocode.AddressGeocode,
// GooglePlaces.Search.TextSearch). Google's servers can't be had: answers come from the place list
// places.json (embedded) and the device file's "places" — names and addresses matched word by word,
// straight-line distances, and durations at a set speed per travel mode (driving 40 km/h, transit 25,
// bicycling 15, walking 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common.Enums;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.Directions.Response;
using GoogleApi.Entities.Maps.Geocoding;
using GoogleApi.Entities.Maps.Geocoding.Address.Request;
using GoogleApi.Entities.Places.Search.Text.Request;
using GoogleApi.Entities.Places.Search.Text.Response;
using Newtonsoft.Json.Linq;

namespace GoogleApi
{
    public sealed class QueryEngine<TRequest, TResponse> where TRequest : BaseRequest where TResponse : BaseResponse, new()
    {
        readonly Func<TRequest, TResponse> _answer;
        internal QueryEngine(Func<TRequest, TResponse> answer) => _answer = answer;

        /// <summary>A request without a Key is denied, as by the real service.</summary>
        public Task<TResponse> QueryAsync(TRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // Cancellation is checked only here, before the answer is built, and the task returned
            // is already complete. The library's engine instead waits on an HTTP call that the
            // token can still cut short.
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(string.IsNullOrWhiteSpace(request.Key)
                ? new TResponse { Status = Status.RequestDenied, ErrorMessage = "The provided API key is invalid." }
                : _answer(request));
        }
    }

    public static class GoogleMaps
    {
        public static QueryEngine<DirectionsRequest, DirectionsResponse> Directions { get; } = new QueryEngine<DirectionsRequest, DirectionsResponse>(Places.Directions);

        public static class Geocode
        {
            public static QueryEngine<AddressGeocodeRequest, GeocodeResponse> AddressGeocode { get; } = new QueryEngine<AddressGeocodeRequest, GeocodeResponse>(Places.Geocode);
        }
    }

    public static class GooglePlaces
    {
        public static class Search
        {
            public static QueryEngine<PlacesTextSearchRequest, PlacesTextSearchResponse> TextSearch { get; } = new QueryEngine<PlacesTextSearchRequest, PlacesTextSearchResponse>(Places.TextSearch);
        }
    }

    static class Places
    {
        class Place { public string Id, Name, Address; public Coordinate At; }

        /// <summary>places.json, then the places the phone's geocoder knows (the device file's "places").</summary>
        static readonly Lazy<List<Place>> All = new Lazy<List<Place>>(() =>
        {
            using (var reader = new StreamReader(typeof(Places).Assembly.GetManifestResourceStream("GoogleApi.places.json")))
                return JArray.Parse(reader.ReadToEnd()).Select(p => new Place
                {
                    Name = (string)p["name"], Address = (string)p["address"],
                    At = new Coordinate((double)p["lat"], (double)p["lng"])
                }).Concat(Stubs.DeviceFile.Places.Select(p => new Place
                {
                    Name = (string)p["name"],
                    Address = string.Join(", ", new[] { ((string)p["subThoroughfare"] + " " + (string)p["thoroughfare"]).Trim(),
                        (string)p["locality"], (string)p["countryName"] }.Where(a => !string.IsNullOrEmpty(a))),
                    At = new Coordinate((double)p["latitude"], (double)p["longitude"])
                })).Select((p, i) => { p.Id = "place-" + (i + 1); return p; }).ToList();
        });

        static readonly Regex LatLng = new Regex(@"^\s*(-?\d+(?:\.\d+)?)\s*,\s*(-?\d+(?:\.\d+)?)\s*$");

        static string[] Words(string text) => Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();

        /// <summary>Places whose name and address hold every word of the query, best name match first.</summary>
        static List<Place> Find(string query)
        {
            var words = Words(query ?? "");
            var q = string.Join(" ", words);
            return words.Length == 0 ? new List<Place>() : All.Value
                .Where(p => words.All(Words(p.Name + " " + p.Address).Contains))
                .OrderBy(p => string.Join(" ", Words(p.Name)) == q ? 0 : string.Join(" ", Words(p.Name)).Contains(q) ? 1 : 2)
                .ToList();
        }

        /// <summary>The address of the listed place within 200 m of the point, else the point itself.</summary>
        static string AddressAt(Coordinate c) =>
            All.Value.Where(p => Meters(p.At, c) <= 200).OrderBy(p => Meters(p.At, c)).FirstOrDefault()?.Address ?? c.ToString();

        internal static GeocodeResponse Geocode(AddressGeocodeRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Address)) return new GeocodeResponse { Status = Status.InvalidRequest, ErrorMessage = "Address is required" };
            var m = LatLng.Match(request.Address);
            var results = m.Success
                ? new List<Result> { Result(new Coordinate(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture))) }
                : Find(request.Address).Select(p => new Result { PlaceId = p.Id, FormattedAddress = p.Address, Geometry = new Geometry { Location = p.At } }).ToList();
            return new GeocodeResponse { Status = results.Count > 0 ? Status.Ok : Status.ZeroResults, Results = results };
        }

        static Result Result(Coordinate c) => new Result { FormattedAddress = AddressAt(c), Geometry = new Geometry { Location = c } };

        internal static PlacesTextSearchResponse TextSearch(PlacesTextSearchRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Query)) return new PlacesTextSearchResponse { Status = Status.InvalidRequest, ErrorMessage = "Query is required" };
            var found = Find(request.Query).AsEnumerable();
            if (request.Location != null) found = found.OrderBy(p => Meters(p.At, request.Location));
            var results = found.Select(p => new TextResult { PlaceId = p.Id, Name = p.Name, FormattedAddress = p.Address, Geometry = new Geometry { Location = p.At } }).ToList();
            return new PlacesTextSearchResponse { Status = results.Count > 0 ? Status.Ok : Status.ZeroResults, Results = results };
        }

        static Coordinate Resolve(GoogleApi.Entities.Maps.Common.Location location)
        {
            if (location == null) return null;
            if (string.IsNullOrWhiteSpace(location.Address)) return new Coordinate(location.Latitude, location.Longitude);
            var geocoded = Geocode(new AddressGeocodeRequest { Address = location.Address });
            return geocoded.Status == Status.Ok ? geocoded.Results.First().Geometry.Location : null;
        }

        static double KilometersPerHour(TravelMode mode) =>
            mode == TravelMode.Walking ? 5 : mode == TravelMode.Bicycling ? 15 : mode == TravelMode.Transit ? 25 : 40;

        /// <summary>One route of one leg along the straight line, in steps of at most a kilometre.</summary>
        internal static DirectionsResponse Directions(DirectionsRequest request)
        {
            if (request.Origin == null || request.Destination == null)
                return new DirectionsResponse { Status = Status.InvalidRequest, ErrorMessage = "Origin and destination are required" };
            var from = Resolve(request.Origin);
            var to = Resolve(request.Destination);
            if (from == null || to == null) return new DirectionsResponse { Status = Status.NotFound };

            var total = Meters(from, to);
            var count = Math.Max(1, (int)Math.Ceiling(total / 1000));
            var speed = KilometersPerHour(request.TravelMode) / 3.6;
            Coordinate At(int i) => new Coordinate(from.Latitude + (to.Latitude - from.Latitude) * i / count, from.Longitude + (to.Longitude - from.Longitude) * i / count);
            var steps = new List<Step>();
            var done = 0;
            for (var i = 0; i < count; i++)
            {
                var meters = i == count - 1 ? (int)Math.Round(total) - done : (int)Math.Round(total / count);
                done += meters;
                steps.Add(new Step
                {
                    StartLocation = At(i), EndLocation = At(i + 1), TravelMode = request.TravelMode,
                    Distance = DistanceOf(meters), Duration = DurationOf((int)Math.Round(meters / speed)),
                    PolyLine = new OverviewPolyline { Line = new[] { At(i), At(i + 1) } }
                });
            }
            var leg = new Leg
            {
                StartLocation = from, EndLocation = to, StartAddress = AddressAt(from), EndAddress = AddressAt(to),
                Distance = DistanceOf(steps.Sum(s => s.Distance.Value)), Duration = DurationOf(steps.Sum(s => s.Duration.Value)), Steps = steps
            };
            return new DirectionsResponse { Status = Status.Ok, Routes = new List<Route> { new Route { Summary = "straight line", Legs = new List<Leg> { leg } } } };
        }

        static Distance DistanceOf(int meters) => new Distance
        {
            Value = meters,
            Text = meters < 1000 ? $"{meters} m" : (meters / 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + " km"
        };

        static Duration DurationOf(int seconds)
        {
            var minutes = (int)Math.Round(seconds / 60.0);
            var text = minutes < 60 ? $"{Math.Max(1, minutes)} min{(minutes > 1 ? "s" : "")}" : $"{minutes / 60} hour{(minutes >= 120 ? "s" : "")} {minutes % 60} mins";
            return new Duration { Value = seconds, Text = text };
        }

        internal static double Meters(Coordinate a, Coordinate b) => Stubs.Geo.Meters(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
    }
}
