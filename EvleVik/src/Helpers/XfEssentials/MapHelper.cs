using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvleVik.Helpers.XfEssentials
{
    public static class MapHelper
    {
        /// <summary>
        /// Opens the platform map app with walking directions to the location, labelled with the
        /// description.
        /// </summary>
        public static async Task Open(string description, Location location)
        {
            // A null location does nothing, so callers need no null check and no map app is
            // launched.
            if (location is { })
            {
                var options = new MapLaunchOptions
                {
                    Name = description,
                    NavigationMode = NavigationMode.Walking
                };

                await Map.OpenAsync(location, options);
            }
        }
    }
}
