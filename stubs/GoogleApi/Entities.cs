// Stand-in for GoogleApi's request and response entities (directions, address geocoding, place text search).
using System.Collections.Generic;
using System.Globalization;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common.Enums;

namespace GoogleApi.Entities.Common.Enums
{
    public enum Status { Ok, ZeroResults, OverQueryLimit, RequestDenied, InvalidRequest, NotFound, UnknownError }
}

namespace GoogleApi.Entities.Common
{
    public class Coordinate
    {
        public Coordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######}", Latitude, Longitude);
    }

    public class Geometry { public Coordinate Location { get; set; } }

    /// <summary>Metres.</summary>
    public class Distance { public int Value { get; set; } public string Text { get; set; } }

    /// <summary>Seconds.</summary>
    public class Duration { public int Value { get; set; } public string Text { get; set; } }

    public abstract class BaseRequest { public string Key { get; set; } }

    public abstract class BaseResponse
    {
        public Status Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}

namespace GoogleApi.Entities.Maps.Common
{
    /// <summary>A point by coordinates, or by an address that is geocoded first.</summary>
    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public Location(string address) => Address = address;
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Address { get; set; }
        public override string ToString() => Address ?? new Coordinate(Latitude, Longitude).ToString();
    }
}

namespace GoogleApi.Entities.Maps.Common.Enums
{
    public enum TravelMode { Driving, Walking, Bicycling, Transit }
}

namespace GoogleApi.Entities.Maps.Directions.Request
{
    public class DirectionsRequest : BaseRequest
    {
        public GoogleApi.Entities.Maps.Common.Location Origin { get; set; }
        public GoogleApi.Entities.Maps.Common.Location Destination { get; set; }
        public TravelMode TravelMode { get; set; } = TravelMode.Driving;
    }
}

namespace GoogleApi.Entities.Maps.Directions.Response
{
    public class DirectionsResponse : BaseResponse { public IEnumerable<Route> Routes { get; set; } = new List<Route>(); }
    public class Route { public string Summary { get; set; } public IEnumerable<Leg> Legs { get; set; } }

    public class Leg
    {
        public Coordinate StartLocation { get; set; }
        public Coordinate EndLocation { get; set; }
        public string StartAddress { get; set; }
        public string EndAddress { get; set; }
        public Distance Distance { get; set; }
        public Duration Duration { get; set; }
        public IEnumerable<Step> Steps { get; set; }
    }

    public class Step
    {
        public Coordinate StartLocation { get; set; }
        public Coordinate EndLocation { get; set; }
        public Distance Distance { get; set; }
        public Duration Duration { get; set; }
        public OverviewPolyline PolyLine { get; set; }
        public TravelMode TravelMode { get; set; }
    }

    public class OverviewPolyline { public IEnumerable<Coordinate> Line { get; set; } }
}

namespace GoogleApi.Entities.Maps.Geocoding.Address.Request
{
    public class AddressGeocodeRequest : BaseRequest { public string Address { get; set; } }
}

namespace GoogleApi.Entities.Maps.Geocoding
{
    public class GeocodeResponse : BaseResponse { public IEnumerable<Result> Results { get; set; } = new List<Result>(); }
    public class Result { public string PlaceId { get; set; } public string FormattedAddress { get; set; } public Geometry Geometry { get; set; } }
}

namespace GoogleApi.Entities.Places.Search.Text.Request
{
    /// <summary>Location, when given, orders the results nearest first.</summary>
    public class PlacesTextSearchRequest : BaseRequest
    {
        public string Query { get; set; }
        public Coordinate Location { get; set; }
    }
}

namespace GoogleApi.Entities.Places.Search.Text.Response
{
    public class PlacesTextSearchResponse : BaseResponse { public IEnumerable<TextResult> Results { get; set; } = new List<TextResult>(); }
    public class TextResult { public string PlaceId { get; set; } public string Name { get; set; } public string FormattedAddress { get; set; } public Geometry Geometry { get; set; } }
}
