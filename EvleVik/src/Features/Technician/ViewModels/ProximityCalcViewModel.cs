using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using SH.Shared.Dto;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.ViewModels
{
using Services;
using EvleVik.BLE.Devices;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.NuGet;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using EvleVik.Services;
using Helpers;

public class ProximityCalcViewModel :  ShBaseViewModel, IIAutoInitialize
    {
        #region Fields

        public enum ProcessedRssi
        {
            RawRssi,FilteredRssi,MovingAverage
        }

        public enum TypicalEnvironment
        {
            /// <summary>
            /// Each description gives the usual range of the propagation constant for that setting.
            /// </summary>
            Other,[Description("2 for free space")] FreeSpace,
            [Description("2.7 to 3.5 for urban areas")]UrbanArea,
            [Description("3.0 to 5.0 in suburban areas")]SuburbanArea,
            [Description("1.6 to 1.8 for indoors when there is line of sight to the router")]Indoor
        }

        public const string FriendlyName = "RSSI Proximity Calculator";

        private readonly ITechnicianService _technicianService;

        private readonly XfPickerItemsSource _processedRssiValues = EnumExtension.GetPickerItemsSource<ProcessedRssi>();

        private readonly XfPickerItemsSource _typicalEnvironmentValues = EnumExtension.GetPickerItemsSource<TypicalEnvironment>();

        private ProcessedRssi _rssiToUse = ProcessedRssi.FilteredRssi;

        private TypicalEnvironment _environment;

        private double _txPower;

        /// <summary>
        /// Starts at 1 instead of 0 so Distance can be computed before any calibration is loaded.
        /// </summary>
        private double _signalPropagationConstant =1;

        private double? _rssi;

        private RssiSample _rssiSample;

        private ShDeviceDto _deviceDto;

        #endregion

        #region XF Bindable Properties
        public virtual XfPickerItemsSource ProcessedRssiValues => _processedRssiValues;

        public virtual XfPickerItemsSource TypicalEnvironmentValues => _typicalEnvironmentValues;

        private string _deviceIdentifierParameter;
        public virtual string DeviceIdentifierParameter { 
            get => _deviceIdentifierParameter; 
            set{
                // Both preference keys are built from this value, so bindings to them are told
                // when it changes.
                if (string.Equals(_deviceIdentifierParameter, value, StringComparison.Ordinal)) { return; }
                
                _deviceIdentifierParameter = value;
                OnPropertyChanged(nameof(TxPowerPrefKey));
                OnPropertyChanged(nameof(SignalPropagationConstantPrefKey));
                OnPropertyChanged(nameof(DeviceIdentifierParameter));
            }
        }
        
        private BleDeviceType _bleDeviceTypeParameter;
        public virtual BleDeviceType BleDeviceTypeParameter {
            get=>_bleDeviceTypeParameter;
            set {
                if (_bleDeviceTypeParameter == value) { return; }
                _bleDeviceTypeParameter = value;
                OnPropertyChanged(nameof(TxPowerByBleDeviceTypePrefKey));
                OnPropertyChanged(nameof(BleDeviceTypeParameter));
            }
        }

        public virtual ProcessedRssi RssiToUse
        {
            get=>_rssiToUse;
            set
            {
                if (_rssiToUse == value) { return; }
                
                SetProperty(ref _rssiToUse, value);
                OnPropertyChanged(nameof(Distance));
            }
        }

        public virtual TypicalEnvironment Environment
        {
            get=>_environment;
            set
            {
                if (_environment == value) { return; }
                
                SetProperty(ref _environment, value);
            }
        }

        public virtual double TxPower
        {
            get=>_txPower;
            set
            {
                if (_txPower == value) { return; }
                
                // The callback and the call after SetProperty both raise Distance, so bindings are
                // told twice for one change.
                SetProperty(ref _txPower,value,() =>
                {
                    RaisePropertyChanged(nameof(Distance));
                });
                 
                OnPropertyChanged(nameof(Distance));
            }
        }

        public virtual double SignalPropagationConstant
        {
            get=>_signalPropagationConstant;
            set
            {
                if (_signalPropagationConstant == value) { return; }
                
                SetProperty(ref _signalPropagationConstant,value,() =>
                {
                    RaisePropertyChanged(nameof(Distance));
                });
                OnPropertyChanged(nameof(Distance));
            }
        }

        public virtual double? Rssi => _rssi;

        public virtual double? FilteredRssi => _rssiSample?.Filtered;

        public virtual double? MovingAverage => _rssiSample?.MovingAverage;

        public virtual DateTime? LastSeen => _rssiSample?.Timestamp;

        private string TxPowerByBleDeviceTypePrefKey =>
            $"{GetType().Name}.{BleDeviceTypeParameter}.{nameof(TxPower)}";

        private string TxPowerPrefKey => $"{GetType().Name}.{DeviceIdentifierParameter}.{nameof(TxPower)}";

        private string SignalPropagationConstantPrefKey =>
            $"{GetType().Name}.{DeviceIdentifierParameter}.{nameof(SignalPropagationConstant)}";

        /// <summary>
        /// Recomputed on every read from the selected reading, so every input that changes it must
        /// raise a change notice for Distance.
        /// </summary>
        public virtual double? Distance
        {
            get
            {
                double? rssiToUse = null;
                switch (RssiToUse)
                {
                    case ProcessedRssi.RawRssi:
                        rssiToUse = Rssi;
                        break;
                    case ProcessedRssi.FilteredRssi:
                        rssiToUse = FilteredRssi;
                        break;
                    case ProcessedRssi.MovingAverage:
                        rssiToUse = MovingAverage;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Zero TxPower or zero constant means the calibration is not set yet; a zero
                // constant would also divide by zero. Null is shown instead of a number.
                if(rssiToUse.HasValue && TxPower!=0 && SignalPropagationConstant!=0) 
                    return Math.Pow(10, (TxPower - rssiToUse.Value) / (10 * SignalPropagationConstant));
                return null;
            }
        }
        #endregion

        #region Commands

        public virtual DelegateCommand CaptureRssiCommand { get; }
        #endregion


        public ProximityCalcViewModel(ITechnicianService technicianService, INavigationService navigationService,
            IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Title = FriendlyName;
            _technicianService = technicianService;
            
            CaptureRssiCommand = new DelegateCommand(() =>
            {
                // Capture is ignored until a raw reading has arrived.
                if (!Rssi.HasValue) { return; }

                // The current raw reading becomes the reference power, so capture it while holding
                // the device at the reference distance.
                TxPower = Math.Round(Rssi.Value, 6);
            });
        }

        #region Class methods

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);
            AutoInitialize<string>(parameters,nameof(DeviceIdentifierParameter));
            AutoInitialize<BleDeviceType>(parameters, nameof(BleDeviceTypeParameter));
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            
            if (string.IsNullOrEmpty(DeviceIdentifierParameter)) { return; }
                
            Title = DeviceIdentifierParameter;

            // The per-device key wins; the per-device-type key is the fallback, so a device never
            // calibrated starts from the last TxPower saved for its type. The server values loaded
            // next overwrite both.
            TxPower = Preferences.Get(TxPowerPrefKey, Preferences.Get(TxPowerByBleDeviceTypePrefKey, 0d));
            SignalPropagationConstant = Preferences.Get(SignalPropagationConstantPrefKey, 1d);
            // Awaited before subscribing, so readings only start updating the screen once any
            // stored server calibration is applied.
            await GetDeviceProximityParamsAsync();
            
            // The handler runs for every device's update and keeps only the one whose Identifier
            // matches; the comparison is case-sensitive.
            MessagingCenter.Subscribe<object,IBleDevice>(this,"BleDeviceRssiUpdated", 
                (sender,device) =>
                {
                    if (!string.Equals(device.Identifier, DeviceIdentifierParameter)) { return; }

                    _rssi = device.Rssi;
                    _rssiSample = device.RssiAnalyzer.CurrentRssiSample;
                        
                    RaisePropertyChanged(nameof(Rssi));
                    RaisePropertyChanged(nameof(FilteredRssi));
                    RaisePropertyChanged(nameof(MovingAverage));
                    RaisePropertyChanged(nameof(LastSeen));
                    RaisePropertyChanged(nameof(Distance)); 
                    
                });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            
            // Must match the subscribe in OnNavigatedTo, or the page keeps receiving updates after
            // leaving and each return adds another handler.
            MessagingCenter.Unsubscribe<object,IBleDevice>(this,"BleDeviceRssiUpdated");
        }
        
        

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Picking an environment sets the constant to the middle of its published range; Other
            // leaves the current value for manual entry. Example: urban 2.7 to 3.5 gives 3.1.
            if (args.PropertyName.Equals(nameof(Environment)))
            {
                switch (Environment)
                {
                    case TypicalEnvironment.FreeSpace:
                        SignalPropagationConstant = 2;
                        break;
                    case TypicalEnvironment.UrbanArea:
                        SignalPropagationConstant = CalcSignalPropagationConstant(2.7, 3.5);
                        break;
                    case TypicalEnvironment.SuburbanArea:
                        SignalPropagationConstant = CalcSignalPropagationConstant(3, 5);
                        break;
                    case TypicalEnvironment.Indoor:
                        SignalPropagationConstant = CalcSignalPropagationConstant(1.6, 1.8);
                        break;
                    case TypicalEnvironment.Other:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected override async void OnExecuteToolsCommand()
        {
            try
            {
                if (!string.IsNullOrEmpty(DeviceIdentifierParameter))
                {
                    var popupResult = await DisplayAlertAsync("Proximity Params", "Saving TxPower and Signal Propagation Constant for the device", "OK",
                        "Cancel");

                    if (popupResult)
                    {
                        // Saved under the device-type key too, so other devices of the same type
                        // start from this TxPower.
                        Preferences.Set(TxPowerByBleDeviceTypePrefKey, TxPower);
                        Preferences.Set(TxPowerPrefKey, TxPower);
                        Preferences.Set(SignalPropagationConstantPrefKey, SignalPropagationConstant);
                        
                        // Preferences are written first, so the local calibration survives even if
                        // the server call fails; that failure only shows a toast.
                        await SetDeviceProximityParamsAsync();
                    }
                    
                }
            }
            catch (Exception loadException)
            {
                Debug.WriteLine(loadException);
                await HandleExceptionAsync(loadException);
            }
        }
        
        #endregion
        
        #region Helpers

        private static double CalcSignalPropagationConstant(double min,double max)
        {
            // Midpoint of the range, for example 3 and 5 give 4.
            return min + ((max - min) / 2);
        }

        private async Task GetDeviceProximityParamsAsync()
        {
            try
            {
                IsBusy = true;
                
                // The cache is cleared so the notes reflect the latest calibration saved from any
                // phone.
                ShService.ClearCache();
                var deviceDtoList = await ShService.GetDevicesByIdentifierAsync(DeviceIdentifierParameter);
                _deviceDto = deviceDtoList.Devices.Any() ? deviceDtoList.Devices.First() : null;

                if (_deviceDto==null)
                {
                    ToastService.LongAlert("Device is unregistered",false);
                    return;
                }
                
                // The device's notes field carries the calibration as JSON; empty notes keep the
                // local values.
                if (!string.IsNullOrEmpty(_deviceDto.DevAddressNotes))
                {
                    var proximityParams = JsonConvert.DeserializeObject<ProximityParams>(_deviceDto.DevAddressNotes);

                    if (proximityParams != null)
                    {
                        TxPower = proximityParams.TxPower;
                        SignalPropagationConstant = proximityParams.SignalPropagationConstant;
                    }
                    
                }
            }
            catch (Exception e)
            {
                ToastService.LongAlert(e.Message,false);
            }
            finally
            {
                // Posted to the main thread because the await may resume elsewhere and IsBusy
                // drives the UI.
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            }
        }
        
        private async Task SetDeviceProximityParamsAsync()
        {
            // Nothing is sent when the device was not found on the server during OnNavigatedTo.
            if(_deviceDto ==null) { return; }
            
            try
            {
                IsBusy = true;
                
                // Numbers are formatted with the invariant culture so a comma decimal separator on
                // the phone does not reach the server.
                var paramsParams = new List<KeyValuePair<string, string>>()
                {
                    new("Identifier",DeviceIdentifierParameter),
                    new(nameof(ProximityParams.TxPower),
                        TxPower.ToString(CultureInfo.InvariantCulture)),
                    new(nameof(ProximityParams.SignalPropagationConstant),
                        SignalPropagationConstant.ToString(CultureInfo.InvariantCulture))
                };
                
                await _technicianService.SetDeviceProximityParamsAsync(TechnicianSession.Factory(DeviceIdentifierParameter),
                    _deviceDto.Id, paramsParams);
                
                ToastService.LongAlert("Proximity Params saved successfully",false);
            }
            catch (Exception e)
            {
                ToastService.LongAlert(e.Message,false);
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
            }
        }
        
        #endregion
        
    }
}
