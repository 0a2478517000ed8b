using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GoogleApi;
using GoogleApi.Entities.Common;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.Geocoding.Address.Request;
using GoogleApi.Entities.Places.Search.Text.Request;
using EvleVik.Features.Favorites.Models;
using EvleVik.Resources;

namespace EvleVik.Helpers
{
    /// <summary>
    /// Google requests with the app's key: directions, address geocoding and place search.
    /// </summary>
    public static class GoogleApiHelper
    {
        public static void InitializeRequest(DirectionsRequest request)
        {
            // Only the key is set; the caller fills in origin, destination and the rest.
            request.Key = Secrets.GoogleMapsApiKey;
        }

        /// <summary>
        /// The coordinates of the first match, or null when the address is not found.
        /// </summary>
        public static async Task<Coordinate> QueryAddressGeocode(string address)
        {
            var response = await GoogleMaps.Geocode.AddressGeocode.QueryAsync(
                new AddressGeocodeRequest { Key = Secrets.GoogleMapsApiKey, Address = address });
            // Any status but Ok gives null, including zero results. A null response, or a first
            // result without geometry, also gives null.
            return response?.Status == Status.Ok ? response.Results.FirstOrDefault()?.Geometry?.Location : null;
        }

        public static async Task<IEnumerable<FavoriteLocation>> GetPlacesAsync(string query, CancellationToken cancellationToken = default)
        {
            var response = await GooglePlaces.Search.TextSearch.QueryAsync(
                new PlacesTextSearchRequest { Key = Secrets.GoogleMapsApiKey, Query = query }, cancellationToken);
            // A failed or empty search gives an empty sequence, never null.
            if (response?.Status != Status.Ok)
                return Enumerable.Empty<FavoriteLocation>();
            // ToList runs the projection once, here, so a caller that enumerates twice makes no
            // second pass.
            return response.Results.Select(result => new FavoriteLocation
            {
                Name = result.Name,
                Address = result.FormattedAddress,
                Latitude = result.Geometry.Location.Latitude,
                Longitude = result.Geometry.Location.Longitude
            }).ToList();
        }
    }
}
