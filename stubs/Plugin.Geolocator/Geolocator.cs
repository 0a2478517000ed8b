// Stand-in for Xam.Plugin.Geolocator: the phone's position is the device-file object "location" (latitude,
// longitude, optional altitude, accuracy, speed, course), as for Xamarin.Essentials; "locationEnabled": false
// turns location off, and "permissions" (LocationWhenInUse / location / default) grants it. While listening,
// the file is re-read when it changes and PositionChanged fires for each move of at least the minimum
// distance (checked every minimum time, at least every 250 ms). Events are posted to the
// SynchronizationContext of the StartListeningAsync call, when there is one.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Geolocator.Abstractions;
using Stubs;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position ?? throw new ArgumentNullException(nameof(position));
        public Position Position { get; }
    }

    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;
        public GeolocationError Error { get; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occured: " + error) => Error = error;
        public GeolocationError Error { get; }
    }

    public enum ActivityType { Other, AutomotiveNavigation, Fitness, OtherNavigation }

    public class ListenerSettings
    {
        public bool AllowBackgroundUpdates { get; set; }
        public bool PauseLocationUpdatesAutomatically { get; set; } = true;
        public ActivityType ActivityType { get; set; } = ActivityType.Other;
        public bool ListenForSignificantChanges { get; set; }
        public bool DeferLocationUpdates { get; set; }
        public double? DeferralDistanceMeters { get; set; }
        public TimeSpan? DeferralTime { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsListening { get; }
        bool SupportsHeading { get; }
        bool IsGeolocationAvailable { get; }
        bool IsGeolocationEnabled { get; }
        event EventHandler<PositionErrorEventArgs> PositionError;
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<IGeolocator> _current = new Lazy<IGeolocator>(() => new DeviceFileGeolocator());
        public static IGeolocator Current => _current.Value;
    }

    class DeviceFileGeolocator : IGeolocator
    {
        readonly object _lock = new object();
        Timer _timer;
        SynchronizationContext _context;
        double _minimumDistance;
        Position _last;
        bool _failing;
        DateTime _fileTime;

        public double DesiredAccuracy { get; set; } = 100;
        public bool IsListening => _timer != null;
        public bool SupportsHeading => true;
        public bool IsGeolocationAvailable => true;
        public bool IsGeolocationEnabled { get { Refresh(); return DeviceFile.Get("locationEnabled", true); } }
        public event EventHandler<PositionErrorEventArgs> PositionError;
        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<Position> GetLastKnownLocationAsync()
        {
            Refresh();
            return Task.FromResult(Authorized() && DeviceFile.Get("locationEnabled", true) ? Read() : null);
        }

        /// <summary>
        /// The timeout is ignored in this stub, since the position is read from the device file at
        /// once; the real plugin waits up to the timeout for a fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            token?.ThrowIfCancellationRequested();
            Refresh();
            if (!Authorized()) throw new GeolocationException(GeolocationError.Unauthorized);
            var position = DeviceFile.Get("locationEnabled", true) ? Read() : null;
            return position != null ? Task.FromResult(position) : throw new GeolocationException(GeolocationError.PositionUnavailable);
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
        {
            if (minimumDistance < 0) throw new ArgumentOutOfRangeException(nameof(minimumDistance));
            if (IsListening) throw new InvalidOperationException("Already listening");
            if (!Authorized())
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.Unauthorized));
                return Task.FromResult(false);
            }
            lock (_lock)
            {
                _context = SynchronizationContext.Current;
                _minimumDistance = minimumDistance;
                _last = null;
                _failing = false;
                var period = TimeSpan.FromMilliseconds(Math.Max(250, minimumTime.TotalMilliseconds));
                _timer = new Timer(_ => Tick(), null, TimeSpan.Zero, period);
            }
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            lock (_lock)
            {
                if (_timer == null) return Task.FromResult(true);
                _timer.Dispose();
                _timer = null;
            }
            return Task.FromResult(true);
        }

        void Tick()
        {
            Action raise = null;
            lock (_lock)
            {
                if (_timer == null) return;
                Refresh();
                var position = Authorized() && DeviceFile.Get("locationEnabled", true) ? Read() : null;
                if (position == null)
                {
                    if (!_failing)
                    {
                        var error = new PositionErrorEventArgs(Authorized() ? GeolocationError.PositionUnavailable : GeolocationError.Unauthorized);
                        raise = () => PositionError?.Invoke(this, error);
                    }
                    _failing = true;
                }
                else
                {
                    _failing = false;
                    if (_last == null || Meters(_last, position) >= Math.Max(_minimumDistance, 1e-3))
                    {
                        _last = position;
                        var args = new PositionEventArgs(position);
                        raise = () => PositionChanged?.Invoke(this, args);
                    }
                }
            }
            if (raise == null) return;
            if (_context != null) _context.Post(_ => { if (IsListening) raise(); }, null);
            else raise();
        }

        /// <summary>Reads the device file again when it was written since it was last read.</summary>
        void Refresh()
        {
            var time = File.Exists(DeviceFile.Path) ? File.GetLastWriteTimeUtc(DeviceFile.Path) : default;
            if (time != _fileTime) { _fileTime = time; DeviceFile.Reload(); }
        }

        static bool Authorized()
        {
            var status = DeviceFile.Get<string>("permissions.LocationWhenInUse") ?? DeviceFile.Get<string>("permissions.locationWhenInUse")
                         ?? DeviceFile.Get<string>("permissions.location") ?? DeviceFile.Get("permissions.default", "Granted");
            return string.Equals(status, "Granted", StringComparison.OrdinalIgnoreCase);
        }

        Position Read()
        {
            if (!(DeviceFile.Root["location"] is JObject fix) || fix["latitude"] == null || fix["longitude"] == null) return null;
            return new Position
            {
                Timestamp = DateTimeOffset.Now,
                Latitude = (double)fix["latitude"],
                Longitude = (double)fix["longitude"],
                Altitude = (double?)fix["altitude"] ?? 0,
                Accuracy = (double?)fix["accuracy"] ?? DesiredAccuracy,
                Speed = (double?)fix["speed"] ?? 0,
                Heading = (double?)fix["course"] ?? 0,
            };
        }

        static double Meters(Position a, Position b) => Geo.Meters(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
    }
}
