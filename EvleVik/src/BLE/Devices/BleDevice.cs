using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Plugin.BluetoothLE;
using Prism.Events;
using Prism.Ioc;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.BLE.Commands;
using EvleVik.BLE.GpsMonitoring;
using EvleVik.BLE.Logger;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.BLE.Utils;
using EvleVik.Services;
using SH.Shared.Dto;

namespace EvleVik.BLE.Devices
{
    /// <summary>
    /// Mother or base class for a bluetooth device.
    /// </summary>
    public class BleDevice:
        Prism.Mvvm.BindableBase,
        IBleDevice,
        IDisposableExtension,
        IDisposable
    {
        //=======================================
        //  private & protected variables
        //=======================================
        private IDevice _bluetoothDevice = null;
        private Guid _uuid = Guid.Empty;
        private string _bluetoothName = string.Empty;
        private int _rssi = 0;
        private DateTime? _lastSeen = null;
        private readonly DateTime _discoveringTime = DateTime.Now;
        private string _description = string.Empty;
        private readonly Analyzer _rssiAnalyzer;
        private bool _failedToSendCommand = false;
        private bool _isObsolete = false;
        private bool _isDisposed = false;
        private System.IDisposable _watchdogSubscription = null;
        private EvleVik.Helpers.DeviceTimer _watchdogTimer = null;
        protected static EvleVik.BLE.IScanner Scanner { get; } = ((Prism.PrismApplicationBase)Xamarin.Forms.Application.Current).Container.Resolve<EvleVik.BLE.IScanner>();
        private GpsMonitorData _gpsMonitorData = null;
        protected static IShService ShService { get; } = ((Prism.PrismApplicationBase)Xamarin.Forms.Application.Current).Container.Resolve<EvleVik.Services.IShService>();
        protected static IGpsMonitor GpsMonitor { get; } = new GpsMonitor();
        protected static IBleLogger Logger { get; } = global::EvleVik.App.ContainerProvider.Resolve<EvleVik.BLE.Logger.IBleLogger>();
        private ShDeviceDto _deviceDto = null;
        private bool _deviceDtoResolved = false;
        private readonly Guid _knownService = Guid.Empty;
        private readonly Guid _commandCharacteristic = Guid.Empty;
        private readonly Guid _resultCharacteristic = Guid.Empty;
        private readonly Guid _notifyCharacteristic = Guid.Empty;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
        //=======================================
        //  constructor
        //=======================================
        public BleDevice()
            : base()
        {
            // The analyzer receives this instance while it is still being constructed.
            _rssiAnalyzer = new Analyzer(this);
        }
        #region propertyChanged

        private void OnUuidChanged()
        {
            RaisePropertyChanged(nameof(Identifier));
        }

        private void OnBluetoothNameChanged()
        {
            RaisePropertyChanged(nameof(FriendlyName));
        }

        private void OnDeviceDtoChanged()
        {
            RaisePropertyChanged(nameof(IsGpsMonitored));
            RaisePropertyChanged(nameof(RssiCalibration));
            RaisePropertyChanged(nameof(RssiIgnoredFilter));
        }
        #endregion
        //=======================================
        //  public properties
        //=======================================
        #region public
        /// <summary>
        /// Device type of this class, NEVER set it to `BleDeviceType.Unknown`
        /// </summary>
        public virtual BleDeviceType BleDeviceType => BleDeviceType.Unknown;
        /// <summary>
        /// Readonly if this bluetooth device is known to our BLE devices.
        /// </summary>
        public virtual bool IsKnownDevice => this.BleDeviceType != BleDeviceType.Unknown;
        /// <summary>
        /// Plugin's internal bluetooth device object.
        /// </summary>
        public virtual IDevice BluetoothDevice
        {
            get => this._bluetoothDevice;
            set
            {
                if (object.Equals(this._bluetoothDevice, value)) return;
                base.SetProperty<IDevice>(ref this._bluetoothDevice, value);
            }
        }
        /// <summary>
        /// Device's UUID.
        /// </summary>
        public virtual Guid Uuid
        {
            get => this._uuid;
            set
            {
                // Identifier and FullName are derived from Uuid, so they are notified here.
                // Identifier is raised twice, once by OnUuidChanged and once explicitly.
                if (this._uuid == value) return;
                base.SetProperty<Guid>(ref this._uuid, value, this.OnUuidChanged);
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Identifier)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullName)));
            }
        }
        /// <summary>
        /// Device's bluetooth device name.
        /// </summary>
        public virtual string BluetoothName
        {
            get => this._bluetoothName;
            set
            {
                if (string.Equals(this._bluetoothName, value)) return;
                base.SetProperty<string>(ref this._bluetoothName, value, this.OnBluetoothNameChanged);
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FriendlyName)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullName)));
            }
        }
        /// <summary>
        /// Readonly and fixed string used to identify this device across platforms.
        /// Get from `Uuid`, use for cache and dictionary, shown to user, and to query remote server.
        /// </summary>
        public virtual string Identifier
        {
            get => this.Uuid.ToString();
            // Derived from Uuid here; devices that carry their own identifier override both accessors.
            set { }
        }
        /// <summary>
        /// Signal's strength: -100~0 (0 is strongest).
        /// </summary>
        public virtual int Rssi
        {
            get
            {
                if (!this.RssiCalibration.HasValue) return this._rssi;
                // Integer percent scaling that truncates toward zero: raw -80 with calibration 120
                // gives -96, with calibration 50 gives -40. A calibration of 0 makes every reading
                // 0, the strongest possible value.
                return this._rssi * this.RssiCalibration.Value / 100;
            }
            set
            {
                if ((this._rssi == value)) return;
                base.SetProperty<int>(ref this._rssi, value);
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RawRssi)));
            }
        }
        /// <summary>
        /// Original RSSI value raised directly from OS's bluetooth service.
        /// </summary>
        public virtual int RawRssi => this._rssi;
        /// <summary>
        /// How many percentage of Rssi should be changed, -100 ~ -100: -100 => 0, 100 => 200. NULL means 100.
        /// </summary>
        public virtual int? RssiCalibration => GetRssiCalibration(this.DeviceDto);
        /// <summary>
        /// From business server: calibrated RSSI less or equal to this value considered to be too weak and ignored.
        /// </summary>
        public virtual int? RssiIgnoredFilter => this.DeviceDto?.DevBleIgnored;
        /// <summary>
        /// Get RSSI calibration.
        /// @see RssiCalibration
        /// </summary>
        /// <param name="deviceDto"></param>
        /// <returns></returns>
        private static int? GetRssiCalibration(ShDeviceDto? deviceDto)
        {
            int? result;
            // A calibration of exactly 100 is reported as null, so callers can use HasValue to
            // decide whether any scaling applies. Any other value, including 0 and negative
            // values, is returned as is.
            if (deviceDto is null || deviceDto.DevBleCalibration == 100)
                result = null;
            else
                result = deviceDto.DevBleCalibration;
            return result;
        }
        /// <summary>
        /// Get calibrated RSSI.
        /// @see RssiCalibration
        /// </summary>
        /// <param name="deviceDto"></param>
        /// <returns></returns>
        private static int GetCalibratedRssi(ShDeviceDto? deviceDto, int rssi)
        {
            int? calibration = GetRssiCalibration(deviceDto);
            if (!calibration.HasValue)
                return rssi;
            return rssi * calibration.Value / 100;
        }
        /// <summary>
        /// If the input RSSI value is too weak to be considered.
        /// </summary>
        /// <param name="rssi">raw RSSI value</param>
        /// <returns>Ture: the value is too weak and should be ignored</returns>
        public virtual bool RssiIgnored(int rssi)
        {
            // should only works in known device
            if (!this.IsKnownDevice) return false;
            // DeviceDto maybe unavailable if it is not resolved yet, fallback to cached value if possible.
            ShDeviceDto? dto = DeviceDtoResolved ?
                this.DeviceDto :
                ShService.FindCachedDeviceDtoByIdentifier(this.Identifier);
            int calibratedRssi = GetCalibratedRssi(dto, rssi);
            if (dto is not null && dto.DevBleIgnored.HasValue)
                return Math.Abs(dto.DevBleIgnored.Value) <= Math.Abs(calibratedRssi);
            return false; // default not set, not ignored
        }
        /// <summary>
        /// Client's device found time.
        /// </summary>
        public virtual DateTime DiscoveringTime
        {
            get => this._discoveringTime;
            set
            {
                if (System.DateTime.Equals(this._discoveringTime, value)) return;
                // Assigning the same value is accepted as a no-op. Any other value throws, so the
                // discovery time stays fixed at construction.
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Client's device last seen time.
        /// </summary>
        public virtual DateTime? LastSeen { get => this._lastSeen; set => this._lastSeen = value; }
        /// <summary>
        /// GpsMonitorData associated with this device.
        /// </summary>
        public virtual GpsMonitorData GpsMonitorData
        {
            get => this._gpsMonitorData;
            set
            {
                if (object.Equals(this._gpsMonitorData, value)) return;
                base.SetProperty<GpsMonitorData>(ref this._gpsMonitorData, value);
            }
        }
        /// <summary>
        /// Readonly, raw records of RSSI history.
        /// </summary>
        public virtual EvleVik.BLE.RssiAnalyzer.Analyzer RssiAnalyzer => this._rssiAnalyzer;
        /// <summary>
        /// Description, use for Debug purpose.
        /// </summary>
        public virtual string Description
        {
            get => this._description;
            set
            {
                if (string.Equals(this._description, value)) return;
                base.SetProperty<string>(ref this._description, value);
            }
        }
        /// <summary>
        /// Device entity from server side.
        /// </summary>
        public virtual ShDeviceDto? DeviceDto
        {
            get => this._deviceDto;
            set
            {
                if (object.Equals(this._deviceDto, value)) return;
                // Every property derived from the DTO is re-notified. Some of them are raised
                // twice, once by OnDeviceDtoChanged and once explicitly.
                base.SetProperty<ShDeviceDto>(ref this._deviceDto, value, this.OnDeviceDtoChanged);
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RssiCalibration)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Rssi)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RawRssi)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RssiIgnoredFilter)));
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsGpsMonitored)));
            }
        }
        /// <summary>
        /// If the DeviceDto is already resolved, whether success or not.
        /// Unresolved DTO maybe caused by unregistered device or network
        /// issues, use this flag to check out if `DeviceDto` is empty because
        /// not yet resolved / network broken or unregistered eventually.
        /// </summary>
        public virtual bool DeviceDtoResolved
        {
            get => this._deviceDtoResolved;
            set
            {
                if (this._deviceDtoResolved == value) return;
                base.SetProperty<bool>(ref this._deviceDtoResolved, value);
            }
        }
        /// <summary>
        /// Bluetooth's know service's UUID.
        /// Implementation maybe useless in some device types which connection status has been checked before touch.
        /// </summary>
        public virtual Guid KnownService => this._knownService;
        /// <summary>
        /// Bluetooth's characteristic uuid which can send command.
        /// </summary>
        public virtual Guid CommandCharacteristic => this._commandCharacteristic;
        /// <summary>
        /// Bluetooth's characteristic uuid which accept command result.
        /// </summary>
        public virtual Guid ResultCharacteristic => this._resultCharacteristic;
        /// <summary>
        /// Bluetooth's characteristic uuid which can be used for notification.
        /// </summary>
        public virtual Guid NotifyCharacteristic => this._notifyCharacteristic;
        /// <summary>
        /// If this device type can solely support password setting.
        /// </summary>
        public virtual bool IsPasswordSupported => false;
        /// <summary>
        /// If this button_id of the device is set with password.
        /// </summary>
        /// <param name="buttonId"></param>
        /// <returns></returns>
        public virtual bool IsPasswordProtected(ButtonCommand.Button buttonId) => false;
        /// <summary>
        /// New command to send to this device.
        /// </summary>
        /// <param name="buttonId">Which function's invoked from device.</param>
        /// <returns>Command object to process.</returns>
        public virtual IBleCommand NewButtonCommand(ButtonCommand.Button buttonId)
            => new ButtonCommand(this, buttonId);
        /// <summary>
        /// Command to send in bytes.
        /// </summary>
        /// <param name="buttonId">Which function's invoked from device.</param>
        /// <returns>Bytes to send.</returns>
        public virtual byte[] CommandData(ButtonCommand.Button buttonId)
            => throw new NotImplementedException();
        /// <summary>
        /// Sematph to avoid mono/multi thread conflict.
        /// </summary>
        public virtual SemaphoreSlim Semaphore => this._semaphore;
        /// <summary>
        /// If the latest command failed to be sent to device.
        /// </summary>
        public virtual bool FailedToSendCommand
        {
            get => this._failedToSendCommand;
            set
            {
                if (this._failedToSendCommand == value) return;
                this._failedToSendCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FailedToSendCommand)));
            }
        }
        /// <summary>
        /// If sending command to device.
        /// </summary>
        public virtual bool SendingCommand
        {
            get
            {
                try
                {
                    // Probes the semaphore with a zero timeout. Failing to take it means a command
                    // currently holds it. A successful probe has to be released right away,
                    // otherwise this getter would block every later command.
                    if (!this.Semaphore.Wait(TimeSpan.Zero)) // don't wait at all
                        return true;
                    this.Semaphore.Release();
                    return false;
                }
                catch
                {
                    // Wait or Release throws once Dispose has disposed the semaphore. A disposed
                    // device reports that it is not sending instead of throwing from a property
                    // getter.
                    return false; // already disposed?
                }
            }
        }
        /// <summary>
        /// If device is obsolete.
        /// </summary>
        public virtual bool IsObsolete
        {
            get => this._isObsolete;
            set
            {
                if (this._isObsolete == value) return;
                this._isObsolete = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsObsolete)));
            }
        }
        /// <summary>
        /// Client device bluetooth friendly name.
        /// </summary>
        public virtual string FriendlyName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.BluetoothName))
                    return this.BluetoothName;
                return "(No Name)";
            }
        }
        /// <summary>
        /// Name for user to identify. BleDeviceType plus Uuid, or FriendlyName plus mac address.
        /// </summary>
        public virtual string FullName
        {
            get
            {
                if (this.IsKnownDevice)
                    return string.Format("{0}-{1}", this.BleDeviceType, this.Identifier);
                else
                    return $"{FriendlyName}-{Utils.Constants.UuidToMacAddress(Uuid)}";
            }
        }
        /// <summary>
        /// Init client custom device variables from scan result. Call this once.
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns></returns>
        public virtual void Initialize(IScanResult scanResult)
        {
            // Expects a non-null scanResult.Device. Setting BluetoothDevice first lets a known
            // device start its watchdog before Uuid is assigned.
            this.BluetoothDevice = scanResult.Device;
            this.Uuid = scanResult.Device.Uuid;
        }
        /// <summary>
        /// Update scan data (including Uuid, etc).
        /// </summary>
        /// <param name="scanResult"></param>
        /// <returns>True if Uuid is equal to current.</returns>
        public virtual bool TrySet(IScanResult scanResult)
        {
            bool uuidSet = false;
            try
            {
                if (this.Uuid == scanResult.Device.Uuid)
                {
                    // The return value reports only whether the Uuid matched. Exceptions raised
                    // after that point are swallowed, and true is still returned.
                    uuidSet = true;
                    if (!object.ReferenceEquals(this.BluetoothDevice, scanResult.Device))
                        this.BluetoothDevice = scanResult.Device;
                    // The advertised local name is preferred. When it is null or empty, the OS
                    // device name is used instead.
                    this.BluetoothName = string.IsNullOrEmpty(scanResult.getAdvertisementData(out _)?.LocalName) ?
                        scanResult.Device.Name :
                        scanResult.getAdvertisementData(out _)?.LocalName;
                    this.Refresh(scanResult.Rssi);
                }
            }
            catch (Exception)
            {
            }
            return uuidSet;
        }
        /// <summary>
        /// Refresh bluetooth data.
        /// </summary>
        /// <param name="rssi"></param>
        public virtual void Refresh(int rssi)
        {
            this.Rssi = rssi;
            this._lastSeen = DateTime.Now;
            // Only known devices feed the analyzer, and it receives the calibrated value, not the
            // raw one.
            if (this.IsKnownDevice)
                this.RssiAnalyzer.Add(this.Rssi);
        }
        /// <summary>
        /// Device found by IBluetoothScanner.
        /// </summary>
        public virtual void DeviceDiscovered()
        {
        }
        /// <summary>
        /// Device's last seen time changed.
        /// </summary>
        public virtual void RaiseLastSeenChanged()
        {
            base.RaisePropertyChanged(nameof(LastSeen));
        }
        /// <summary>
        /// Is GPS-monitored device (whether is tracking placement).
        /// </summary>
        public virtual bool IsGpsMonitored => (this.DeviceDto?.DevGpsMonitoring ?? false) && this.DeviceDto.HasLocation;
        /// <summary>
        /// Resolve DeviceDto and other shared properties in BLE & HF circumstances.
        /// </summary>
        /// <returns>Whether successful.</returns>
        public async virtual Task<bool> ResolveShProperties()
        {
            try
            {
                // The flag is cleared first so that RssiIgnored falls back to the cached record
                // while this lookup is in flight.
                this.DeviceDtoResolved = false;
                this.Description = "searching...";
                ShDeviceResolver resolver = await ShService.GetDevicesByIdentifierAsync(this.Identifier, Guid.Empty, CancellationToken.None);
                this.DeviceDto = resolver.Devices.Any() ? resolver.Devices.First() : null;
                this.Description = this.DeviceDto != null ? this.DeviceDto.ShortDescription : "unregistered device";
                // Caching is done in cached ShService, no cache needed here.
                if (this.IsGpsMonitored)
                    await GpsMonitor.Register(this);
                // Rssi's getter depends on RssiCalibration. Raising these again after the DTO
                // arrives makes bound views pick up the calibrated value.
                if (this.RssiCalibration.HasValue)
                {
                    this.RaisePropertyChanged(nameof(RssiCalibration));
                    this.RaisePropertyChanged(nameof(Rssi));
                }
            }
            catch (Exception ex)
            {
                this.Description = ex.Message;
            }
            finally
            {
                // Runs on success, on failure and after an exception, so DeviceDtoResolved always
                // ends up true. RssiIgnored then stops falling back to the cache. The guard avoids
                // raising a change notification when the value is already true.
                if (this.DeviceDtoResolved == false) // only set when previous is false
                    this.DeviceDtoResolved = true;
            }
            // Always returns true, even when the lookup threw. Callers need to check DeviceDto or
            // Description to know whether a record was found.
            return true;
        }
        /// <summary>
        /// Is this device equals to the input one.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public virtual bool IsEqualTo(IBleDevice device) => this.Uuid != Guid.Empty && this.Uuid == device.Uuid;
        /// <summary>
        /// Whether this device is disposed.
        /// </summary>
        public virtual bool IsDisposed
        {
            get => this._isDisposed;
            private set
            {
                if (this._isDisposed == value) return;
                this._isDisposed = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDisposed)));
            }
        }
        /// <summary>
        /// Implement IDispoable.
        /// </summary>
        /// <param name="disposing"></param>
        protected async virtual void Dispose(bool disposing)
        {
            if (this.IsDisposed) return;
            if (disposing)
            {
                // The device is unregistered only if it is still GPS monitored at this point. This
                // depends on DeviceDto, so clearing DeviceDto first would skip unregistering.
                if (this.IsGpsMonitored)
                    await GpsMonitor.UnRegister(this); // prevent no-longer-in-scanning device kept triggering GPS upload event.
                IDisposable semaphore = this.Semaphore;
                ObjectExtension.SafeDispose(ref semaphore);
                this.BluetoothDevice?.SafeCancelConnection();
                ObjectExtension.SafeDispose(ref _watchdogSubscription);
            }
            // Set even when disposing is false. A second call returns immediately at the top of
            // the method.
            this.IsDisposed = true;
        }
        public virtual void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
        #region protected
        /// <summary>
        /// Runs on every property change, including the explicit extra notifications raised by the
        /// setters above. Watchdog wiring only happens for known devices, and only when
        /// BluetoothDevice changes.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (string.IsNullOrEmpty(args.PropertyName)) return;
            if (!IsKnownDevice) return;
            switch (args.PropertyName)
            {
                case "BluetoothDevice":
                    if (_watchdogTimer is null)
                    {
                        // The timer is created once per instance and reused across device swaps.
                        // When it fires, it cancels the current connection, whichever
                        // BluetoothDevice that is at that moment.
                        _watchdogTimer = new(delegate
                        {
                            var device = BluetoothDevice;
                            if (device is null) return;
                            device.SafeCancelConnection();
                        }, TimeSpan.FromSeconds(30), false, false);
                    }

                    // The previous subscription is disposed before subscribing to the new device,
                    // so a replaced IDevice can no longer restart or stop the shared timer.
                    ObjectExtension.SafeDispose(ref _watchdogSubscription);
                    // BluetoothDevice is dereferenced without a null check, so setting it to null
                    // on a known device throws here, after the base notification has already been
                    // raised.
                    _watchdogSubscription = BluetoothDevice.WhenStatusChanged().Subscribe(delegate (ConnectionStatus connectionState)
                    {
                        try
                        {
                            switch (connectionState)
                            {
                                // Leaving the connection stops the watchdog. Entering Connecting
                                // or Connected restarts its 30 second window, and when that window
                                // elapses the connection is cancelled.
                                case ConnectionStatus.Disconnected:
                                case ConnectionStatus.Disconnecting:
                                    _watchdogTimer?.Stop();
                                    break;

                                case ConnectionStatus.Connected:
                                case ConnectionStatus.Connecting:
                                    _watchdogTimer?.Restart();
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are reported with the triggering status instead of being
                            // thrown, so a single failure does not end the status subscription.
                            Crashes.TrackError(ex, new Dictionary<string, string> { { nameof(connectionState), connectionState.ToString() } });
                        }
                    });
                    break;
            }
        }
        #endregion
    }
}
