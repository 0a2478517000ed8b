// Stand-in for Xamarin.Essentials Compass and Accelerometer: the heading and shakes come from the device file.
using System;
using System.IO;
using System.Threading;
using Stubs;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum SensorSpeed { Default, UI, Game, Fastest }

    public readonly struct CompassData
    {
        public CompassData(double headingMagneticNorth) => HeadingMagneticNorth = headingMagneticNorth;
        public double HeadingMagneticNorth { get; }
    }

    public class CompassChangedEventArgs : EventArgs
    {
        public CompassChangedEventArgs(CompassData reading) => Reading = reading;
        public CompassData Reading { get; }
    }

    /// <summary>Heading from the device-file key "heading" (degrees); no key means the phone has no compass.</summary>
    public static class Compass
    {
        static double? _last;

        public static event EventHandler<CompassChangedEventArgs> ReadingChanged;
        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// sensorSpeed and applyLowPassFilter are ignored, because readings come only when the
        /// device file changes (polled every 200 ms). Xamarin.Essentials uses them to set the
        /// sampling rate and smoothing.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter)
        {
            if (IsMonitoring) throw new InvalidOperationException("Compass has already been started.");
            if (DeviceFile.Get<double?>("heading") == null) throw new FeatureNotSupportedException("The phone has no compass.");
            IsMonitoring = true;
            _last = null;
            SensorWatch.Changed += Read;
            SensorWatch.Add();
            Read();
        }

        public static void Stop()
        {
            if (!IsMonitoring) return;
            IsMonitoring = false;
            SensorWatch.Changed -= Read;
            SensorWatch.Remove();
        }

        static void Read()
        {
            var heading = DeviceFile.Get<double?>("heading");
            if (heading == null || heading == _last) return;
            _last = heading;
            SensorWatch.OnUi(() =>
            {
                if (IsMonitoring) ReadingChanged?.Invoke(null, new CompassChangedEventArgs(new CompassData(heading.Value)));
            });
        }
    }

    /// <summary>Each rise of the device-file counter "shakes" while monitoring is a shake.</summary>
    public static class Accelerometer
    {
        static long _shakes;

        public static event EventHandler ShakeDetected;
        public static bool IsMonitoring { get; private set; }

        /// <summary>
        /// sensorSpeed is ignored, and there is no ReadingChanged here, only ShakeDetected.
        /// Xamarin.Essentials' Accelerometer also reports each reading at that rate.
        /// </summary>
        public static void Start(SensorSpeed sensorSpeed)
        {
            if (IsMonitoring) throw new InvalidOperationException("Accelerometer has already been started.");
            IsMonitoring = true;
            _shakes = DeviceFile.Get("shakes", 0L);
            SensorWatch.Changed += Read;
            SensorWatch.Add();
        }

        public static void Stop()
        {
            if (!IsMonitoring) return;
            IsMonitoring = false;
            SensorWatch.Changed -= Read;
            SensorWatch.Remove();
        }

        static void Read()
        {
            var shakes = DeviceFile.Get("shakes", 0L);
            for (; _shakes < shakes; _shakes++)
                SensorWatch.OnUi(() => { if (IsMonitoring) ShakeDetected?.Invoke(null, EventArgs.Empty); });
            _shakes = shakes;
        }
    }

    /// <summary>While a sensor is on, watches the device file and re-reads it when it changes.</summary>
    static class SensorWatch
    {
        static readonly object Lock = new object();
        static Timer _timer;
        static int _users, _busy;
        static string _path;
        static DateTime _stamp;

        internal static event Action Changed;

        internal static void Add()
        {
            lock (Lock)
                if (_users++ == 0)
                {
                    _path = DeviceFile.Path;
                    _stamp = Stamp();
                    _timer = new Timer(Tick, null, 200, 200);
                }
        }

        internal static void Remove()
        {
            lock (Lock)
                if (_users > 0 && --_users == 0)
                {
                    _timer.Dispose();
                    _timer = null;
                }
        }

        static DateTime Stamp() => File.Exists(_path) ? File.GetLastWriteTimeUtc(_path) : DateTime.MinValue;

        static void Tick(object state)
        {
            if (Interlocked.Exchange(ref _busy, 1) == 1) return;
            try
            {
                var stamp = Stamp();
                if (stamp == _stamp) return;
                _stamp = stamp;
                DeviceFile.Reload();
                Changed?.Invoke();
            }
            catch (Exception) { _stamp = default; } // a half-written file: read it again on the next tick
            finally { _busy = 0; }
        }

        /// <summary>Sensor events arrive on the UI loop, as the phone's sensor callbacks do.</summary>
        internal static void OnUi(Action action)
        {
            try { Device.BeginInvokeOnMainThread(action); }
            catch (InvalidOperationException) { action(); } // Forms not started
        }
    }
}
