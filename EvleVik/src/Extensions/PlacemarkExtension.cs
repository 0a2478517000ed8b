/*
 * Builds a one-line address from a placemark, using Thoroughfare as the street and Locality as the
 * city. For example, SubThoroughfare "12", street "Elm St", city "Springfield", AdminArea "IL" and
 * country "United States" give "12 Elm St Springfield. IL. United States".
 */
using System;
using System.Text;
using Xamarin.Essentials;

namespace EvleVik.Extensions
{
    public static class PlacemarkExtension
    {
        #region Methods

        public static string GetStreetName(this Placemark placeMark) => placeMark.Thoroughfare;

        public static string GetCityName(this Placemark placeMark) => placeMark.Locality;

        public static string GetAddress(this Placemark placeMark)
        {
            var address = new StringBuilder();

            address.Append(placeMark.SubThoroughfare + " " + placeMark.GetStreetName() + " " + placeMark.GetCityName() + ". ");

            // The admin area is added for every country name except this one, compared ignoring
            // case under the current culture. Null parts leave extra spaces inside the text, since
            // Trim only cleans the ends.
            if (!string.Equals(placeMark.CountryName, "Israel", StringComparison.CurrentCultureIgnoreCase))
            {
                address.Append($"{placeMark.AdminArea}. ");
            }

            address.Append($"{placeMark.CountryName}");
            return address.ToString().Trim();
        }

        #endregion
    }
}
