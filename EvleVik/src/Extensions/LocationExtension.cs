/*
 * Helpers for a Xamarin.Essentials location: reverse geocoding to its first placemark, a readable
 * address built by PlacemarkExtension.GetAddress, and copies of its latitude and longitude into
 * GoogleApi and Xamarin.Forms.Maps coordinate types. GetAddressAsync awaits GetPlacemarkAsync, so
 * geocoding errors surface as exceptions while a missing placemark gives an empty string.
 */
using System.Linq;
using System.Threading.Tasks;
using GoogleApi.Entities.Maps.Common;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace EvleVik.Extensions
{
    public static class LocationExtension
    {
        #region Methods

        /// <summary>
        /// True for a position never set (0, 0).
        /// </summary>
        public static bool IsNullOrDefault(this Xamarin.Forms.Maps.Position position) => position.Equals(default(Xamarin.Forms.Maps.Position));

        public static async Task<Placemark> GetPlacemarkAsync(this Location location)
        {
            // A null or empty placemark list gives null rather than throwing.
            var placeMarks = await Geocoding.GetPlacemarksAsync(location);
            return placeMarks?.FirstOrDefault();
        }

        public static async Task<string> GetAddressAsync(this Location location)
        {
            var placeMark = await location.GetPlacemarkAsync();
            return placeMark is not null ? placeMark.GetAddress() : string.Empty;
        }

        /// <summary>
        /// Only latitude and longitude carry over; altitude and accuracy are dropped, as in
        /// ToXamarinMapsPosition.
        /// </summary>
        public static GoogleApi.Entities.Maps.Common.Location ToGoogleApiLocation(this Location location) =>
            new GoogleApi.Entities.Maps.Common.Location(location.Latitude, location.Longitude);

        public static Xamarin.Forms.Maps.Position ToXamarinMapsPosition(this Location location)
        {
            return new Xamarin.Forms.Maps.Position(location.Latitude, location.Longitude);
        }

        #endregion
    }
}
