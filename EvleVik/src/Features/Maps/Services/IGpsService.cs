/*
 * Starts and stops location updates and keeps the last known location. Both calls take the
 * listener, so each listener is started and stopped on its own.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvleVik.Features.Maps.Services
{
    public interface IGpsService
    {
        bool IsListening { get; }
        Location LastKnownLocation { get; }
        Task StartListeningAsync(IGpsListener listener);
        Task StopListeningAsync(IGpsListener listener);
        
    }
}
