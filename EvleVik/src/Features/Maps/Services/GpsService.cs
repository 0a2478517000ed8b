#region Using

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

#endregion

namespace EvleVik.Features.Maps.Services
{
    /// <summary>
    /// Shares one device geolocator among any number of listeners: updates start with the first
    /// listener added and stop when the last one is removed.
    /// </summary>
    public class GpsService : IGpsService
    {
        public virtual bool IsListening => CrossGeolocator.Current.IsListening;

        public virtual Location LastKnownLocation { get; private set; }

        /// <summary>
        /// A duplicate listener is reported but not added twice, so it still needs only one
        /// matching stop call.
        /// </summary>
        public virtual async Task StartListeningAsync(IGpsListener listener)
        {
            if (!_listeners.Add(listener))
            {
                TrackError("listener is already present in the HashSet.");
            }

            // Only the first listener starts updates; later listeners just join the set and get
            // the same position events.
            if (_listeners.Count == 1)
            {
                if (CrossGeolocator.Current.IsListening)
                {
                    TrackError("GeoLocator is already listening.");
                }
                else
                {
                    // Accuracy must be set before starting, because it applies to the listening
                    // session that is being opened.
                    CrossGeolocator.Current.DesiredAccuracy = DesiredAccuracy;
                    var gpsListeningStart = await CrossGeolocator.Current.StartListeningAsync(MinimumTime, MinimumDistance, IncludeHeading, iOS_ListenerSettings);

                    if (!gpsListeningStart)
                    {
                        TrackError("GeoLocator failed to start listening.");
                    }

                    // Handlers are attached even when the start call reports failure, so the stop
                    // path can always detach them.
                    CrossGeolocator.Current.PositionChanged += PositionChanged;
                    CrossGeolocator.Current.PositionError += PositionError;
                }
            }
        }

        /// <summary>
        /// An unknown listener is reported and does not count as a removal, so it never triggers a
        /// stop while others remain.
        /// </summary>
        public virtual async Task StopListeningAsync(IGpsListener listener)
        {
            if (!_listeners.Remove(listener))
            {
                TrackError("listener is is not found in the HashSet.");
            }

            if (!_listeners.Any())
            {
                if (!CrossGeolocator.Current.IsListening)
                {
                    TrackError("GeoLocator is not listening.");
                }
                else
                {
                    var gpsListeningStop = await CrossGeolocator.Current.StopListeningAsync();

                    if (!gpsListeningStop)
                    {
                        TrackError("GeoLocator failed to stop listening.");
                    }

                    // Clearing the last location means a later subscriber never sees a position
                    // from an earlier session.
                    LastKnownLocation = null;
                    CrossGeolocator.Current.PositionChanged -= PositionChanged;
                    CrossGeolocator.Current.PositionError -= PositionError;
                }
            }
        }

        private void PositionChanged(object sender, PositionEventArgs e)
        {
            var location = new Location(e.Position.Latitude, e.Position.Longitude);
            LastKnownLocation = location;

            // Listeners are iterated over a copy so one can stop or start listening from inside
            // its callback without breaking the loop.
            var listeners = _listeners.ToArray();
            foreach (var listener in listeners)
            {
                listener.GeolocationChanged(location, e);
            }
        }

        /// <summary>
        /// Position errors are only reported to crash analytics; listeners are not told and updates
        /// keep running.
        /// </summary>
        private static void PositionError(object sender, PositionErrorEventArgs e) => TrackError($"PositionError: {e.Error}.");

        /// <summary>
        /// Errors are tracked, not thrown, so callers of start and stop never see these faults as
        /// exceptions.
        /// </summary>
        private static void TrackError(string message) => Microsoft.AppCenter.Crashes.Crashes.TrackError(new GpsServiceException(message));

        private readonly HashSet<IGpsListener> _listeners = new HashSet<IGpsListener>();

        /// <summary>
        /// Accuracy in metres, and updates at most once a second or per metre moved.
        /// </summary>
        private static double DesiredAccuracy => 10;

        private static TimeSpan MinimumTime => TimeSpan.FromSeconds(value: 1);

        private static double MinimumDistance => 1;

        private static bool IncludeHeading => false;

        /// <summary>
        /// Keeps iOS updates in the foreground only, undeferred and never auto-paused, with the
        /// same time and distance thresholds as the other platforms.
        /// </summary>
        private static ListenerSettings iOS_ListenerSettings { get; } = new ListenerSettings
        {
            ActivityType = ActivityType.Other,
            AllowBackgroundUpdates = false,
            DeferLocationUpdates = false,
            DeferralDistanceMeters = MinimumDistance,
            DeferralTime = MinimumTime,
            ListenForSignificantChanges = false,
            PauseLocationUpdatesAutomatically = false
        };
    }
}
