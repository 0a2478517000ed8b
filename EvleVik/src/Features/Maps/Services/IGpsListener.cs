/*
 * Callback passed to IGpsService when listening starts. It receives a location together with the
 * position event args.
 */
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;

namespace EvleVik.Features.Maps.Services
{
    public interface IGpsListener
    {
        void GeolocationChanged(Location location, PositionEventArgs e);
    }
}
