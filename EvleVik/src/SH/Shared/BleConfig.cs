using Newtonsoft.Json;
using Xamarin.Essentials;
using System;
using System.ComponentModel;

namespace SH.Shared
{
    public class BleConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// The instance is loaded from preferences on first access; later changes reach preferences
        /// only through SetToPreferences.
        /// </summary>
        static readonly Lazy<BleConfig> Lazy = new Lazy<BleConfig>(() => new BleConfig().GetFromPreferences());

        public static BleConfig Instance => Lazy.Value;

        public virtual event PropertyChangedEventHandler PropertyChanged;

        int scanTime = 10;
        /// <summary>
        /// Duration of time for which the app scans for beacons, in seconds
        /// </summary>
        /// <remarks>If this property or ScanPauseTime is set to zero, the scanning will be continuous. </remarks>
        public virtual int ScanTime
        {
            get => scanTime;
            set
            {
                if (scanTime == value) return;
                scanTime = value;
                // Derived properties are raised too, so bindings to ScanTimeSpan and
                // ContinuousScanning refresh when ScanTime changes.
                OnPropertyChanged(nameof(ScanTimeSpan));
                OnPropertyChanged(nameof(ContinuousScanning));
                OnPropertyChanged(nameof(ScanTime));
            }
        }

        int scanPauseTime;
        /// <summary>
        /// Duration of time (in seconds) for which the app does not scan for beacons
        /// </summary>
        public virtual int ScanPauseTime
        {
            get => scanPauseTime;
            set
            {
                if (scanPauseTime == value) return;
                scanPauseTime = value;
                // ContinuousScanning depends on both times, so it is raised here as well as from
                // ScanTime.
                OnPropertyChanged(nameof(ScanPauseTimeSpan));
                OnPropertyChanged(nameof(ContinuousScanning));
                OnPropertyChanged(nameof(ScanPauseTime));
            }
        }

        /// <summary>
        /// Value in seconds, exposed as OperationTimeoutTimeSpan.
        /// </summary>
        int operationTimeout = 10;
        public virtual int OperationTimeout {
            get => operationTimeout; 
            set
            {
                if (operationTimeout == value) return;
                operationTimeout = value;
                OnPropertyChanged(nameof(OperationTimeoutTimeSpan));
                OnPropertyChanged(nameof(OperationTimeout));
            } 
        }

        /// <summary>
        /// Pausing in the background is enabled on both platforms by default; there is no setter,
        /// so values come only from this initializer or deserialization into the existing instance.
        /// </summary>
        readonly PlatformSpecific<bool> pausedInBackground = new PlatformSpecific<bool> { Android = true, iOS = true };
        public virtual PlatformSpecific<bool> PausedInBackground => pausedInBackground;

        int rssiWindow = 15;
        /// <summary>
        /// Length of RSSI history to use to determine if a device is within proximity of a beacon
        /// </summary>
        public virtual int RssiWindow
        {
            get => rssiWindow;
            set
            {
                if (rssiWindow == value) return;
                rssiWindow = value;
                OnPropertyChanged(nameof(RssiWindow));
            }
        }

        /// <summary>
        /// Beacons and traffic lights use longer RSSI histories than the general 15-sample window:
        /// 30 and 45 samples.
        /// </summary>
        int rssiWindowForBeacons = 30;
        public virtual int RssiWindowForBeacons
        {
            get => rssiWindowForBeacons;
            set
            {
                if (rssiWindowForBeacons == value) return;
                rssiWindowForBeacons = value;
                OnPropertyChanged(nameof(RssiWindowForBeacons));
            }
        }

        int rssiWindowForTrafficLights = 45;
        public virtual int RssiWindowForTrafficLights
        {
            get => rssiWindowForTrafficLights;
            set
            {
                if (rssiWindowForTrafficLights == value) return;
                rssiWindowForTrafficLights = value;
                OnPropertyChanged(nameof(RssiWindowForTrafficLights));
            }
        }

        /// <summary>
        /// Number of samples fed to the smoothing filter; the default filter is the mode filter.
        /// </summary>
        int smoothingWindow = 10;
        public virtual int SmoothingWindow
        {
            get => smoothingWindow;
            set
            {
                if (smoothingWindow == value) return;
                smoothingWindow = value;
                OnPropertyChanged(nameof(SmoothingWindow));
            }
        }

        int gracePeriodOnConnection = 20;
        /// <summary>
        /// Duration of time (in seconds) that the app will not issue an automatic disconnect when a device has disconnected
        /// </summary>
        public virtual int GracePeriodOnConnection
        {
            get => gracePeriodOnConnection;
            set
            {
                if (gracePeriodOnConnection == value) return;
                gracePeriodOnConnection = value;
                OnPropertyChanged(nameof(GracePeriodOnConnectionTimeSpan));
                OnPropertyChanged(nameof(GracePeriodOnConnection));
            }
        }

        int gracePeriodOnButtonPressed = 8;
        /// <summary>
        /// Duration of time (in seconds) that the app will not issue an automatic disconnect after the app has interacted with the connected device
        /// </summary>
        public virtual int GracePeriodOnButtonPressed
        {
            get => gracePeriodOnButtonPressed;
            set
            {
                if (gracePeriodOnButtonPressed == value) return;
                gracePeriodOnButtonPressed = value;
                OnPropertyChanged(nameof(GracePeriodOnButtonPressedTimeSpan));
                OnPropertyChanged(nameof(GracePeriodOnButtonPressed));
            }
        }

        int ptrQualifyingPeriod = 30;
        /// <summary>
        /// Duration for which a beacon must have a certain signal strength to qualify for the PelvoNo voice menu
        /// </summary>
        public virtual int PtrQualifyingPeriod
        {
            get => ptrQualifyingPeriod;
            set
            {
                if (ptrQualifyingPeriod == value) return;
                ptrQualifyingPeriod = value;
                OnPropertyChanged(nameof(PtrQualifyingTimeSpan));
                OnPropertyChanged(nameof(PtrQualifyingPeriod));
            }
        }

        /// <summary>
        /// The backing field name differs from the property name; JSON uses the property name.
        /// </summary>
        int refreshInterval = 60;
        public virtual int TrafficLightRefreshInterval
        {
            get => refreshInterval;
            set
            {
                if (refreshInterval == value) return;
                refreshInterval = value;
                OnPropertyChanged(nameof(TrafficLightRefreshInterval));
            }
        }

        SmoothingFilter smoothingFilter = SmoothingFilter.ModeFilter;
        public virtual SmoothingFilter SmoothingFilter
        {
            get => smoothingFilter;
            set
            {
                if (smoothingFilter == value) return;
                smoothingFilter = value;
                OnPropertyChanged(nameof(SmoothingFilter));
            }
        }

        MovingAverageMethod movingAverageMethod = MovingAverageMethod.ExponentialMovingAverage;
        public virtual MovingAverageMethod MovingAverageMethod
        {
            get => movingAverageMethod;
            set
            {
                if (movingAverageMethod == value) return;
                movingAverageMethod = value;
                OnPropertyChanged(nameof(MovingAverageMethod));
            }
        }

        /// <summary>
        /// A zero in either scan time or pause time turns off the scan/pause cycle, for example
        /// ScanTime 10 with ScanPauseTime 0 scans without stopping.
        /// </summary>
        public virtual bool ContinuousScanning => ScanTimeSpan == TimeSpan.Zero || ScanPauseTimeSpan == TimeSpan.Zero;

        /// <summary>
        /// Values are whole seconds, so ScanTime 10 gives 00:00:10.
        /// </summary>
        public virtual TimeSpan ScanTimeSpan => TimeSpan.FromSeconds(ScanTime);
        public virtual TimeSpan ScanPauseTimeSpan => TimeSpan.FromSeconds(ScanPauseTime);
        public virtual TimeSpan OperationTimeoutTimeSpan => TimeSpan.FromSeconds(OperationTimeout);
        public virtual TimeSpan GracePeriodOnButtonPressedTimeSpan => TimeSpan.FromSeconds(GracePeriodOnButtonPressed);
        public virtual TimeSpan GracePeriodOnConnectionTimeSpan => TimeSpan.FromSeconds(GracePeriodOnConnection);
        public virtual TimeSpan PtrQualifyingTimeSpan => TimeSpan.FromSeconds(PtrQualifyingPeriod);

        /// <summary>
        /// Missing, empty or unreadable preferences fall back to a config with the defaults above
        /// instead of failing at startup.
        /// </summary>
        BleConfig GetFromPreferences()
        {
            try
            {
                // With no stored value the empty string deserializes to null, which the
                // null-coalescing turns into defaults.
                return JsonConvert.DeserializeObject<BleConfig>(Preferences.Get(nameof(BleConfig), string.Empty)) ?? new BleConfig();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return new BleConfig();
            }
        }

        public virtual BleConfig SetToPreferences()
        {
            // The whole object, including computed properties, is stored as JSON under the key
            // "BleConfig".
            var value = JsonConvert.SerializeObject(this);
            Preferences.Set(nameof(BleConfig), value);

            return this;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
