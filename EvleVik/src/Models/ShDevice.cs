using Newtonsoft.Json;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using EvleVik.BLE;
using EvleVik.BLE.Logger;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.Net;
using EvleVik.Services;
using SH.Shared;
using SH.Shared.Dto;
using System;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using static SH.Shared.Dto.ShDeviceDto;
using EvleVik.BLE.Devices;
using System.Text;
using EvleVik.Services.Common;

namespace EvleVik.Models
{
    /// <summary>
    /// Process-wide selection of the device in use; the constructor subscribes to scanner and
    /// technician messages, so every change of the selection runs through Set or SetManually.
    /// </summary>
    public class ShDevice : BindableBase
    {
        public enum Reason
        {
            ByAlgorithm,
            ByGpsMonitor,
            ByUserRequest,
            ByTechnician
        }


        #region Singleton Implementation

        /// <summary>
        /// Lazy gives thread-safe single construction, so the MessagingCenter subscriptions are
        /// registered only once.
        /// </summary>
        private static readonly Lazy<ShDevice> Lazy = new Lazy<ShDevice>(() => new ShDevice());

        public static ShDevice Current => Lazy.Value;

        private ShDevice()
        {
            // The cache is cleared for any technician change, not only for the current device, so
            // the next lookup of any identifier goes to the cloud.
            MessagingCenter.Subscribe<object, string>(this, XfMessages.TechnicianDevicePropertiesChanged,
                (sender, arg) =>
                {
                    ShService.ClearCache();
                    // Clearing the selection when the changed device is the current one makes the
                    // next RSSI update select and fetch it again.
                    if (string.Equals(arg, Identifier))
                        Set(null, Reason.ByTechnician);
                });

            MessagingCenter.Subscribe<object>(this, "BleScannerStopped",
                (sender) =>
                {
                    Set(null, Reason.ByAlgorithm);
                });

            MessagingCenter.Subscribe<object, IBleDevice>(this, "BleDeviceBecomesObsolete",
                (sender, arg) =>
                {
                    //The device in use becomes obsolete
                    if (string.Equals(arg.Identifier, Identifier))
                    {
                        Set(null, Reason.ByAlgorithm);
                        return;
                    }

                    //or all registered cluster members are obsolete
                    if (DeviceDto?.IsClusterMasterOf(arg.Identifier) == true)
                    {
                        // The member that just became obsolete is excluded because the scanner may
                        // still return it; the selection is cleared only when no other cluster
                        // member is still visible.
                        var countOfRegisteredAndAvailableDevices = DeviceDto.ClusterMembers
                            .Where(member => !member.Identifier.Equals(arg.Identifier))
                            .Count(member => Scanner.GetDeviceByIdentifier(member.Identifier) != null);

                        if (countOfRegisteredAndAvailableDevices == 0)
                            Set(null, Reason.ByAlgorithm);
                    }
                });

            MessagingCenter.Subscribe<object, IBleDevice>(this, "BleDeviceRssiUpdated",
                (sender, arg) =>
                {
                    // GPS-monitored devices never take part in the strongest-signal selection.
                    if (arg.IsGpsMonitored) return;

                    /* Select the first registered device (if none is selected) */
                    if (string.IsNullOrEmpty(Identifier))
                    {
                        Set(arg, Reason.ByAlgorithm);
                        return;
                    }

                    /* Nothing to do */
                    if (string.Equals(arg.Identifier, Identifier)) return;


                    /* Grace-period */
                    if (GracePeriod != null && GracePeriod > DateTime.Now) return;

                    var activeBleDevice = BleDevice;

                    // Select the device if none is selected
                    if (activeBleDevice == null)
                    {
                        Set(arg, Reason.ByAlgorithm);
                        return;
                    }

                    //wait for a longer time on ptr600
                    if (arg.BleDeviceType == activeBleDevice.BleDeviceType && arg.BleDeviceType == BleDeviceType.Ptr600 && arg.DiscoveringTime.Add(BleConfig.Instance.PtrQualifyingTimeSpan) > DateTime.Now) return;

                    // RSSI is negative dBm, so the smaller absolute value is the stronger signal:
                    // -55 (55) beats -70 (70).
                    if (Math.Abs(arg.RssiAnalyzer.CurrentRssiSample.MovingAverage) < Math.Abs(activeBleDevice.RssiAnalyzer.CurrentRssiSample.MovingAverage))
                        Set(arg, Reason.ByAlgorithm);
                });

        }

        #endregion


        #region Private fields



        private readonly IBleLogger _logger = App.ContainerProvider.Resolve<IBleLogger>();

        private string _identifier = string.Empty;

        private CancellationTokenSource _cancellationTokenSource;

        private ShDeviceDto _deviceDto;

        private bool _deviceDtoResolved;

        private readonly ServiceReq _serviceReq = new ServiceReq();

        private DateTime? _activationTime;

        private DateTime? _gracePeriod;
        #endregion

        #region Properties

        protected static IScanner Scanner { get; } = App.ContainerProvider.Resolve<IScanner>();
        protected static IShService ShService { get; } = App.ContainerProvider.Resolve<IShService>();


        /// <summary>
        /// async void, so callers do not await it and exceptions outside the try are not observed;
        /// a newer call can change Identifier while an older one is still awaiting the cloud.
        /// </summary>
        private async void SetByIdentifier(string identifier, Reason reason)
        {
            // Nothing to do
            if (IsClusterMasterOfCurrentDevice(identifier)) return;

            // Clear the cancellation token 
            _cancellationTokenSource?.SafeDispose();

            // Initialize the current device
            DeviceDto = null;
            // All per-device state is reset before Identifier changes, so bindings never show the
            // previous device's data under the new identifier.
            DeviceDtoResolved = false;
            ServiceReq.Initialize();
            _activationTime = null;
            _gracePeriod = null;
            Identifier = identifier;

            if (!string.IsNullOrEmpty(identifier))
            {
                _activationTime = DateTime.Now;
                // The connection grace period is applied first; RefreshGracePeriod keeps the later
                // end time, so a user request can only extend it.
                RefreshGracePeriod(BleConfig.Instance.GracePeriodOnConnectionTimeSpan);


                switch (reason)
                {
                    case Reason.ByUserRequest:
                        RefreshGracePeriodOnButtonPressed();
                        break;
                    case Reason.ByAlgorithm:
                        break;
                    case Reason.ByGpsMonitor:
                        break;
                    case Reason.ByTechnician:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(reason), reason, null);
                }


                var alertBuilder = new StringBuilder();
                try
                {
                    // Fetch device from cloud
                    Log(Identifier + " - fetching device info from cloud..");

                    var serviceCallResult = ShService.GetCachedDevicesByIdentifier(identifier);
                    if (serviceCallResult == null)
                    {
                        _serviceReq.Id = null;
                        _serviceReq.Guid = Guid.NewGuid();

                        _cancellationTokenSource = new CancellationTokenSource();
                        // The source is disposed once the call finishes, but the field still
                        // references it; the next SetByIdentifier calls SafeDispose on it.
                        using (_cancellationTokenSource)
                        {
                            serviceCallResult = await ShService.GetDevicesByIdentifierAsync(identifier, _serviceReq.Guid, _cancellationTokenSource.Token);
                        }

                        if (!identifier.Equals(Identifier)) return;

                        _serviceReq.Id = serviceCallResult.ServiceReq.Id;
                        _serviceReq.Guid = serviceCallResult.ServiceReq.Guid;
                    }
                    else
                    {
                        _serviceReq.Id = serviceCallResult.ServiceReq.Id;
                        _serviceReq.Guid = serviceCallResult.ServiceReq.Guid;
                    }

                    // Skips the result if another selection replaced Identifier while this call
                    // was awaiting.
                    if (identifier.Equals(Identifier))
                    {
                        var foundDevices = serviceCallResult.Devices;

                        Log($"{ Identifier} - found {foundDevices.Count()} registered devices.");

                        var foundDevice = foundDevices.Any() ? foundDevices.First() : null;

                        // A cluster member is replaced by its first cluster's master, so
                        // Identifier becomes the master's identifier, not the device that was
                        // scanned.
                        if (foundDevice != null && foundDevice.ClusterMemberOf.Any())
                        {
                            foundDevice = foundDevice.ClusterMemberOf.First().ClusterMaster;
                            identifier = foundDevice.Identifier;
                            Identifier = identifier;
                        }

                        DeviceDto = foundDevice;

                        if (DeviceDto != null)
                        {
                            alertBuilder.AppendLine(DeviceDto?.ShortDescription);
                        }
                        else
                        {
                            alertBuilder.AppendLine(Identifier);
                            alertBuilder.AppendLine("Current device is unregistered");
                        }

                        if (foundDevices.Count > 1) alertBuilder.AppendLine($"Found {foundDevices.Count} registered devices.");
                    }
                }
                catch (NoInternetAccessException ex)
                {
                    alertBuilder.AppendLine(ex.Message);
                }
                catch (Exception ex)
                {
                    alertBuilder.AppendLine(Identifier);
                    alertBuilder.AppendLine(ex.Message);
                }
                finally
                {
                    // Only the call whose identifier is still current marks the device as
                    // resolved, including after a failure; after a cluster redirect the local
                    // identifier is updated too, so this still matches.
                    if (identifier.Equals(Identifier))
                        DeviceDtoResolved = true;
                }

                if (alertBuilder.Length > 0)
                    ToastService.LongAlert(alertBuilder.ToString(), false);
            }
        }



        private bool IsClusterMasterOfCurrentDevice(string identifier)
        {
            return DeviceDto?.IsClusterMasterOf(identifier) == true;
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Log activity
        /// </summary>
        public virtual void Log(string description)
        {
            _logger?.Log(BleLogContext.BleAnalyzer, null, description);
        }

        /// <summary>
        /// Identifier for the current device
        /// (could be empty)
        /// </summary>
        public virtual string Identifier
        {
            get => _identifier;
            private set
            {
                //already selected
                if (string.Equals(_identifier, value, StringComparison.Ordinal))
                    return;

                // The guard above already returns on equal values, so SetProperty always raises
                // here; the extra notifications after it repeat IsNull and IsNotNull and add
                // BleDevice, which depends on Identifier.
                SetProperty(ref _identifier, value, () =>
                {
                    RaisePropertyChanged(nameof(IsNull));
                    RaisePropertyChanged(nameof(IsNotNull));
                });

                RaisePropertyChanged(nameof(IsNull));
                RaisePropertyChanged(nameof(IsNotNull));
                RaisePropertyChanged(nameof(BleDevice));
            }
        }

        /// <summary>
        /// Indicates if current dto is null
        /// </summary>
        public virtual bool IsNull => string.IsNullOrEmpty(Identifier);

        /// <summary>
        /// Indicates if current dto is not null
        /// </summary>
        public virtual bool IsNotNull => !IsNull;

        public virtual ShDeviceDto DeviceDto
        {
            get => _deviceDto;
            private set
            {
                // Reference or overridden equality; a different instance with equal content still
                // raises DeviceUsage.
                if (Equals(_deviceDto, value)) return;

                SetProperty(ref _deviceDto, value, () =>
                {
                    RaisePropertyChanged(nameof(DeviceUsage));
                });
                RaisePropertyChanged(nameof(DeviceUsage));
            }
        }

        /// <summary>
        /// Any DevUsage value is cast without a check, so a number with no DeviceUsage member
        /// passes through as is.
        /// </summary>
        public virtual DeviceUsage DeviceUsage => DeviceDto?.DevUsage != null ? (DeviceUsage)DeviceDto.DevUsage : DeviceUsage.None;

        public virtual bool DeviceDtoResolved
        {
            get => _deviceDtoResolved;
            private set
            {
                if (_deviceDtoResolved == value) return;

                SetProperty(ref _deviceDtoResolved, value);
            }
        }

        public virtual ServiceReq ServiceReq => _serviceReq;

        public virtual DateTime? ActivationTime => _activationTime;

        /// <summary>
        /// Grace period : a temporary period of time in which device is forced to stay the same
        /// </summary>
        public virtual DateTime? GracePeriod => _gracePeriod;

        /// <summary>
        /// Looked up from the scanner on each read, so it is null while the selected device is not
        /// currently seen.
        /// </summary>
        public virtual IBleDevice BleDevice =>
            !string.IsNullOrEmpty(Identifier) ? Scanner.GetDeviceByIdentifier(Identifier) : null;        

        /// <summary>
        /// Use to set new grace period on button pressed
        /// </summary>
        public virtual void RefreshGracePeriodOnButtonPressed()
        {
            RefreshGracePeriod(BleConfig.Instance.GracePeriodOnButtonPressedTimeSpan);
        }


        /// <summary>
        /// A zero or negative timespan leaves the grace period unchanged; it is never shortened,
        /// e.g. an end of 10:05 stays 10:05 when a refresh would end at 10:03.
        /// </summary>
        private void RefreshGracePeriod(TimeSpan timeSpan)
        {
            //Nothing to do
            if (string.IsNullOrEmpty(Identifier)) return;

            if (timeSpan.TotalSeconds > 0)
            {
                var date = DateTime.Now.Add(timeSpan);
                _gracePeriod = _gracePeriod == null
                    ? date
                    : (date > _gracePeriod ? date : _gracePeriod);
            }
        }


        /// <summary>
        /// Select or unselect the device using the identifier (not empty)
        /// </summary>
        /// <param name="bleDevice"></param>
        /// <param name="reason"></param>
        public virtual void Set(IBleDevice bleDevice, Reason reason)
        {
            //select by user request, allow only the resolved devices
            if (bleDevice != null && !bleDevice.DeviceDtoResolved)
                return;

            SetByIdentifier(bleDevice?.Identifier, reason);
        }

        /// <summary>
        /// Unlike Set, this skips the resolved check and always starts the user-request grace
        /// period for a non-empty identifier.
        /// </summary>
        public virtual void SetManually(string identifier)
        {
            SetByIdentifier(identifier, Reason.ByUserRequest);
        }
        #endregion
    }
}
