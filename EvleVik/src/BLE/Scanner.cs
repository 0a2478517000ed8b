using Plugin.BluetoothLE;
using EvleVik.BLE.Beacon;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Logger;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using Xamarin.Forms;
using SH.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms.Internals;
using Prism.Ioc;
using Prism.Mvvm;

namespace EvleVik.BLE
{
    /// <summary>
    /// Keeps one live list of BLE devices and iOS beacons in range, drops those that stop
    /// responding, and restarts a scan that has gone quiet. Devices is only changed under _lock,
    /// and additions and removals are posted to the main thread.
    /// </summary>
    public class Scanner : BindableBase, IScanner
    {
        private readonly object _lock = new object();
        private readonly SemaphoreSlim _startScanning = new SemaphoreSlim(1);
        private readonly IAdapter _adapter = CrossBleAdapter.Current;
        private readonly IBeaconManager _beaconManager = DependencyService.Get<IBeaconManager>();
        private readonly ConcurrentDictionary<Guid, IBleDevice> _devices = new ConcurrentDictionary<Guid, IBleDevice>();
        private readonly ConcurrentDictionary<string, IBleDevice> _beacons = new ConcurrentDictionary<string, IBleDevice>();
        private readonly BleConfig _bleConfig = BleConfig.Instance;
        private readonly IBleLogger _logger = App.ContainerProvider.Resolve<IBleLogger>();

        public virtual ObservableCollection<IBleDevice> Devices { get; } = new ObservableCollection<IBleDevice>();

        private bool _initialized;
        private IDisposable _adapterStatusChanged;
        private IDisposable _scanForBle;
        private IDisposable _scanForBeacon;
        private long _nextBleScanCounter;
        private AdapterStatus _bleStatus;
        private int _scanningInterval = 1; //seconds

        private bool _rssiIgnoreFilter = true;

        private ScannerStatus _scannerStatus;
        private readonly Stopwatch _watchdogStopwatch = new Stopwatch();
        private DeviceTimer _watchdogTimer;
        private bool _hasStartedScanningBefore;
        private int _paused;
        
        public Scanner()
        {
            Init();
        }

        public virtual void Init()
        {
            // The constructor calls Init, so any later call returns here and messages are
            // subscribed only once.
            if (_initialized)
            {
                // App resume
                return;
            }

            _initialized = true;

            MessagingCenter.Subscribe<object>(this, "AppSleep", sender =>
            {
                Log($"===> Application Sleep (Pause: {BleConfig.Instance.PausedInBackground.Value}) <===");
                // On sleep the scan is paused only when PausedInBackground is set. Resume always
                // runs, and it returns at once unless the scanner is paused.
                if (BleConfig.Instance.PausedInBackground.Value)
                {
                    Pause();
                }
            });
            
            MessagingCenter.Subscribe<object>(this, "AppResume", sender =>
            {
                Log("===> Application Resume <===");
                Resume();
            });

            _adapterStatusChanged = _adapter.WhenStatusChanged()
                .Subscribe(async status => await WhenAdapterStatusChanged(status));
        }


        private async Task WhenAdapterStatusChanged(AdapterStatus status)
        {
            BleStatus = status;
            Log($"BLE status changed to {status}.");

            try
            {
                // Any state other than PoweredOn stops the scan and clears the lists. PoweredOn
                // starts scanning again only when ScannerExtension says a start is needed.
                switch (status)
                {
                    case AdapterStatus.Unknown:
                    case AdapterStatus.Resetting:
                    case AdapterStatus.PoweredOff:
                    case AdapterStatus.Unauthorized:
                    case AdapterStatus.Unsupported:
                        StopScanning();
                        break;
                    case AdapterStatus.PoweredOn:
                        if (ScannerExtension.StartIsRequired(this))
                        {
                            await StartScanning();
                        }

                        break;
                    default:
                        // An unexpected status is caught below and shown as a toast.
                        throw new ArgumentOutOfRangeException();
                }

                // The scan has already been stopped at this point. The adapter is switched on only
                // where the platform allows the app to control it, and a later PoweredOn event
                // restarts the scan.
                if (status == AdapterStatus.PoweredOff && CrossBleAdapter.Current.CanControlAdapterState())
                {
                    Log("BLE: turning it on.");
                    CrossBleAdapter.Current.SetAdapterState(true);
                }
            }
            catch (Exception e)
            {
                ToastService.LongAlert($"BLE: {e.Message}");
                Log($"BLE status changed to {status}: {e}");
            }
        }

        private static bool UseWatchdog => true;

        public virtual AdapterStatus BleStatus
        {
            get => _bleStatus;
            set
            {
                // The equality check keeps a repeated status from raising PropertyChanged.
                if (_bleStatus == value) return;
                SetProperty(ref _bleStatus, value);
            }
        }

        public virtual ScannerStatus ScannerStatus
        {
            get => _scannerStatus;
            set
            {
                if (_scannerStatus == value) return;
                SetProperty(ref _scannerStatus, value);
            }
        }

        // sec
        public virtual int ScanningInterval
        {
            get => _scanningInterval;
            set
            {
                if (_scanningInterval == value) return;
                SetProperty(ref _scanningInterval, value);
            }
        }

        public virtual bool RssiIgnoreFilter
        {
            get => _rssiIgnoreFilter;
            set
            {
                if (_rssiIgnoreFilter == value) return;
                SetProperty(ref _rssiIgnoreFilter, value);
            }
        }

        /// <summary>
        /// Per-device RSSI filtering applies only while RssiIgnoreFilter is set. When it is
        /// cleared, every reading is accepted.
        /// </summary>
        private bool RssiIgnored(IBleDevice device, int rssi) => RssiIgnoreFilter && device.RssiIgnored(rssi);

        public virtual bool HasStartedScanningBefore
        {
            get => _hasStartedScanningBefore;
            private set
            {
                if (_hasStartedScanningBefore == value) return;
                _hasStartedScanningBefore = value;
                OnPropertyChanged();
            }
        }

        public virtual void Log(string description) => _logger?.Log(BleLogContext.Scanner, null, description);

        public virtual void Log(IBleDevice bleDevice, string description) =>
            _logger?.Log(BleLogContext.Scanner, bleDevice, $"[#{_nextBleScanCounter}] {description}");

        public virtual IBleDevice GetDeviceByIdentifier(string identifier)
        {
            try
            {
                // ToArray takes a snapshot of _devices before the beacons are appended, so the
                // search sees a fixed set of entries.
                return _devices.Values.ToArray().Concat(_beacons.Values)
                    .FirstOrDefault(device => device.Identifier.Equals(identifier));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return null;
            }
        }

        public virtual async Task StartScanning()
        {
            // A zero timeout makes a concurrent start return at once instead of queueing behind
            // the running one.
            if (!_startScanning.Wait(TimeSpan.FromMilliseconds(0)))
            {
                Console.WriteLine("Start scanning is taken");
                return;
            }

            Log(_bleConfig.ContinuousScanning
                ? "Start continuous scanning"
                : $"Start interval scanning: scanTime:{_bleConfig.ScanTimeSpan}, pauseTime:{_bleConfig.ScanPauseTimeSpan}.");

            HasStartedScanningBefore = true;
            // The result counter restarts with each start. It only prefixes device log lines.
            _nextBleScanCounter = 0;

            try
            {
                bool permissionGranted = await PermissionHelper.CheckPermissionLocationAsync();
                // Without location permission nothing starts, and the scanner status is left
                // unchanged.
                if (permissionGranted)
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await GeoLocatorHelper.TurnOnGps();
                    }
                    
                    // Devices found by an earlier scan are dropped, so the list is rebuilt from
                    // fresh results.
                    Reset();
                    Start();
                    MessagingCenter.Send<object>(this, "BleScannerStarted");
                }
            }
            catch (Exception exception)
            {
                ToastService.LongAlert($"BLE: {exception.Message}");
                Log(exception.Message);
                StopScanning();
            }
            finally
            {
                _startScanning.Release();
            }
        }

        private void Reset()
        {
            // Devices is cleared under _lock because UpdateDevices walks it under the same lock.
            lock (_lock) Devices.Clear();
            _devices.Clear();
        }

        private void Start()
        {
            // Clears any scan the platform still holds before a new subscription is made.
            _adapter.StopScan();

            if (UseWatchdog)
            {
                StartWatchdog();
            }

            ScannerStatus = ScannerStatus.Scanning;
            _scanForBle = BluetoothScanner();
            StartBeaconScan();
        }

        private void StartBeaconScan()
        {
            // Beacons are scanned only on iOS. On other platforms _scanForBeacon stays unset.
            switch (Device.RuntimePlatform)
            {
                // Android las beacon bundles are not compatible with the shiny version we use
                case Device.iOS:
                    _beacons.Clear();
                    _scanForBeacon = _beaconManager
                        .Scan()
                        .Catch<XamBeacon, Exception>(exception =>
                        {
                            OnScanError(exception, "scanForBeacon.Catch");
                            return Observable.Empty<XamBeacon>();
                        })
                        .Buffer(TimeSpan.FromSeconds(ScanningInterval))
                        .Subscribe(OnNextBeaconScan, exception =>
                        {
                            OnScanError(exception, "scanForBeacon");
                        }, () =>
                        {
                            Log("scanForBeacon completed");
                        });
                    break;
            }
        }

        private void StartWatchdog()
        {
            // A new timer is built only when coming from Stopped. Start runs this before it sets
            // Scanning, so a resume from Paused only restarts the stopwatch and the existing timer
            // is reused.
            if (ScannerStatus == ScannerStatus.Stopped)
            {
                _watchdogTimer?.Stop();
                // The timeout is the larger of the two RSSI windows, so a scan is not judged
                // stalled sooner than a device could be judged not responding. For example,
                // windows of 10 and 30 give a 30 second check.
                var interval = Math.Max(_bleConfig.RssiWindow, _bleConfig.RssiWindowForBeacons);
                var timeSpan = TimeSpan.FromSeconds(interval);
                _watchdogTimer = new DeviceTimer(() =>
                {
                    switch (ScannerStatus)
                    {
                        case ScannerStatus.Scanning:
                            // No scan result for longer than the timeout counts as a stalled scan.
                            // Pause followed by Resume brings the count back to zero, which stops
                            // the scan and starts it again.
                            if (timeSpan < _watchdogStopwatch.Elapsed)
                            {
                                Pause();
                                Resume();
                                _watchdogStopwatch.Restart();
                            }

                            break;
                        case ScannerStatus.Stopped:
                        case ScannerStatus.Paused:
                            // Time spent stopped or paused must not count towards a stall.
                            _watchdogStopwatch.Restart();
                            break;
                    }
                }, timeSpan, true, true);

                _watchdogStopwatch.Start();
            }
            else
            {
                _watchdogStopwatch.Restart();
            }
        }


        private IDisposable BluetoothScanner()
        {
            if (_bleConfig.ContinuousScanning)
            {
                return
                    // note: https://forums.xamarin.com/discussion/comment/352043/#Comment_352043
                    // note: Scan in .Net standard
                    // https://forums.xamarin.com/discussion/184057/xamarin-android-8-0-1-1-stops-scanning-for-ble-devices-while-in-the-background
                    _adapter.Scan()
                        .Catch<IScanResult, Exception>(exception =>
                        {
                            OnScanError(exception, "scanForBle.Catch");
                            return Observable.Empty<IScanResult>();
                        })
                        .Buffer(TimeSpan.FromSeconds(1))
                        .Buffer(TimeSpan.FromSeconds(ScanningInterval))
                        .Subscribe(OnNextBleScan, exception => { OnScanError(exception, "scanForBle"); },
                            () => { Log("scanForBle completed"); });
            }

            return _adapter.ScanInterval(_bleConfig.ScanTimeSpan, _bleConfig.ScanPauseTimeSpan,
                    BlePlugin.ScanConfig())
                .Catch<IScanResult, Exception>(exception =>
                {
                    OnScanError(exception, "scanForBle.Interval.Catch");
                    return Observable.Empty<IScanResult>();
                })
                .Subscribe(OnNextBleScan, exception => { OnScanError(exception, "scanForBle.Interval"); },
                    () => { Log("scanForBle.Interval completed"); });
        }

        private void OnNextBleScan(IList<IList<IScanResult>> results) =>
            results.ForEach(scanResults => scanResults.ForEach(OnNextBleScan));

        private void OnNextBleScan(IScanResult scanResult)
        {
            // Every result, including one skipped just below, restarts the stopwatch that the
            // watchdog uses to tell whether the scan is alive.
            _watchdogStopwatch.Restart();

            _nextBleScanCounter++;
            // On iOS an RSSI of 127 is skipped, but it still counts as activity and still
            // increments the counter.
            if (scanResult.Rssi == 127 && Device.RuntimePlatform == Device.iOS) // Apple 127
            {
                return; // Probably: "unable to read RSSI", usually triggered when a device is close
            }

            List<IBleDevice> freshDevices = new List<IBleDevice>();

            try
            {
                if (_devices.ContainsKey(scanResult.Device.Uuid))
                {
                    IBleDevice device = _devices[scanResult.Device.Uuid];

                    if (!RssiIgnored(device, scanResult.Rssi))
                    {
                        _devices[scanResult.Device.Uuid].TrySet(scanResult);
                    }
                }
                else
                {
                    IBleDevice device = BleDeviceFactory.BleDevice(scanResult);

                    if (device == null)
                    {
                        Log($"OnNextBleScan:{scanResult.Device.Uuid}, device ignored.");
                    }
                    else if (string.IsNullOrEmpty(device.Identifier))
                    {
                        Log(device, $"empty identifier. ignored.");
                    }
                    else if (!RssiIgnored(device, scanResult.Rssi))
                    {
                        Log(device, $"device discovered.");
                        _devices.TryAdd(scanResult.Device.Uuid, device);

                        // Unknown devices are still tracked in _devices, so their later results
                        // only update them. Only known devices are published to Devices.
                        if (device.IsKnownDevice)
                        {
                            freshDevices.Add(device);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Device.BeginInvokeOnMainThread(() =>
                    Log($"OnNextBleScan: {scanResult.Device.Uuid}: {exception.Message}"));
            }

            UpdateDevices(freshDevices);
        }

        private void OnNextBeaconScan(IList<XamBeacon> scanResults)
        {
            List<IBleDevice> freshDevices = new List<IBleDevice>();

            foreach (var scanResult in scanResults)
            {
                // get rid of iOS beacon invalid RSSI values
                if ((scanResult.Rssi == 127 || scanResult.Rssi == 0) && Device.RuntimePlatform == Device.iOS)
                {
                    continue;
                }

                try
                {
                    if (_beacons.ContainsKey(scanResult.Identifier))
                    {
                        IBleDevice device = _beacons[scanResult.Identifier];

                        if (!RssiIgnored(device, scanResult.Rssi))
                        {
                            _beacons[scanResult.Identifier].Refresh(scanResult.Rssi);
                        }
                    }
                    else
                    {
                        KontaktBeacon device = new KontaktBeacon
                        {
                            MajorNumber = scanResult.Major,
                            MinorNumber = scanResult.Minor,
                            Rssi = scanResult.Rssi,
                            LastSeen = DateTime.Now
                        };

                        // A new beacon whose RSSI is filtered out is not stored, so it is
                        // considered again on its next sighting.
                        if (RssiIgnored(device, scanResult.Rssi))
                        {
                            continue;
                        }

                        device.Refresh(scanResult.Rssi);

                        _beacons.TryAdd(scanResult.Identifier, device);
                        freshDevices.Add(device);
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception);
                }
            }

            UpdateDevices(freshDevices);
        }

        private void UpdateDevices(IReadOnlyCollection<IBleDevice> freshDevices)
        {
            DateTime now = DateTime.Now;
            var obsoleteDevices = new List<IBleDevice>();

            lock (_lock)
            {
                foreach (IBleDevice device in Devices)
                {
                    // Skip devices already made obsolete whose removal from Devices is still
                    // queued on the main thread.
                    if (device.IsObsolete)
                    {
                        continue;
                    }

                    int rssiWindow = Analyzer.RssiWindow(_bleConfig, device.BleDeviceType);
                    // A device with no LastSeen is never treated as not responding. For example,
                    // with a 10 s window, a device last seen 12 s ago is made obsolete.
                    bool notResponding = device.LastSeen.HasValue &&
                                         now.Subtract(device.LastSeen.Value) >= TimeSpan.FromSeconds(rssiWindow);

                    // A device that is sending a command is kept even if it is failing or silent,
                    // so it is not disposed during a send.
                    if ((device.FailedToSendCommand || notResponding) && !device.SendingCommand)
                    {
                        Log(device, $"obsolete: notResponding:{notResponding}, failedToSendCommand:{device.FailedToSendCommand}.");
                        MakeObsolete(device);
                    }
                    else if (device.LastSeen.HasValue)
                    {
                        device.RaiseLastSeenChanged();
                    }
                }
            }

            if (freshDevices.Any() || obsoleteDevices.Any())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    freshDevices.ForEach(ResolveShProperties);

                    lock (_lock)
                    {
                        freshDevices.ForEach(device =>
                        {
                            // Skip a device that an equal entry already represents, so a
                            // rediscovered device is not listed twice.
                            if (Devices.FirstOrDefault(device.IsEqualTo) == null)
                            {
                                Devices.Add(device);
                            }
                        });

                        obsoleteDevices.ForEach(device => Devices.Remove(device));
                    }

                    // Discovery is signalled only after the device is in Devices.
                    freshDevices.ForEach(device => device.DeviceDiscovered());
                });
            }

            void MakeObsolete(IBleDevice bleDevice)
            {
                // The same device is never disposed or reported twice. Exceptions from Dispose are
                // swallowed, and the device is still removed.
                if (obsoleteDevices.Contains(bleDevice))
                {
                    return;
                }

                try
                {
                    bleDevice.IsObsolete = true;
                    bleDevice.Dispose();
                }
                catch
                {
                    // ignored
                }

                obsoleteDevices.Add(bleDevice);
            }

            // The dictionaries are cleaned up on the scanning thread, straight away. Devices is
            // cleaned up later by the posted main-thread action. TryRemove does nothing when the
            // key is in the other dictionary.
            obsoleteDevices.ForEach(device => _devices.TryRemove(device.Uuid, out _));
            obsoleteDevices.ForEach(device => _beacons.TryRemove(device.Identifier, out _));
            obsoleteDevices.ForEach(device => MessagingCenter.Send<object, IBleDevice>(this, "BleDeviceBecomesObsolete", device));
        }

        /// <summary>
        /// Runs without being awaited, so UpdateDevices does not wait for properties to resolve.
        /// </summary>
        private static async void ResolveShProperties(IBleDevice device)
        {
            await device.ResolveShProperties();
        }

        private static void OnScanError(Exception exception, string context)
        {
            Console.WriteLine($"BLE SCANNER ERROR <{context}>: {exception}");
            Crashes.TrackError(exception, new Dictionary<string, string> { { "context", context } });
        }

        /// <summary>
        /// The watchdog is stopped first so it cannot restart the scan while it is being torn down.
        /// Ending with Stopped lets the next StartWatchdog create a new timer; the pause count
        /// starts again from zero.
        /// </summary>
        public virtual void StopScanning()
        {
            StopWatchdog();
            Stop();
            Reset();
            lock (_lock) _paused = 0;
            ScannerStatus = ScannerStatus.Stopped;
            MessagingCenter.Send<object>(this, "BleScannerStopped");
        }

        private void StopWatchdog()
        {
            _watchdogTimer?.Stop();
            _watchdogStopwatch.Stop();
        }

        private void Stop()
        {
            ObjectExtension.SafeDispose(ref _scanForBle);
            ObjectExtension.SafeDispose(ref _scanForBeacon);
        }

        public virtual void Resume()
        {
            // Resume only acts on a paused scanner. Each Pause must be matched by a Resume: the
            // scan restarts only when the count returns to zero. For example, two Pause calls need
            // two Resume calls.
            if (ScannerStatus != ScannerStatus.Paused) return;

            try
            {
                lock (_lock)
                {
                    _paused--;
                    if (_paused == 0)
                    {
                        Start();
                    }
                }
            }
            catch (Exception e)
            {
                ToastService.LongAlert($"BLE: {e.Message}");
                Log(e.Message);
                StopScanning();
            }
        }

        public virtual void Pause()
        {
            // A stopped scanner is never counted as paused, so a later Resume cannot restart a
            // scan that StopScanning ended.
            if (ScannerStatus == ScannerStatus.Stopped)
            {
                return;
            }

            lock (_lock)
            {
                // Only the first of several nested Pause calls stops the scan. Later calls just
                // raise the count, so the scan stays down until every caller has resumed.
                _paused++;
                if (_paused == 1)
                {
                    Stop();
                    ScannerStatus = ScannerStatus.Paused;
                }
            }
        }

        /// <summary>
        /// Disposing stops the adapter status subscription and both scans. The watchdog timer and
        /// the MessagingCenter subscriptions are not touched here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ObjectExtension.SafeDispose(ref _adapterStatusChanged);
                ObjectExtension.SafeDispose(ref _scanForBle);
                ObjectExtension.SafeDispose(ref _scanForBeacon);
            }
        }

        // This code added to correctly implement the disposable pattern.
        public virtual void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
