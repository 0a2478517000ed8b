using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;
using SH.Shared.Dto;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.ViewModels;

public class DevicePropertiesViewModel : TechnicianBaseViewModel
{
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="DevicePropertiesViewModel" /> class.</summary>
    /// <param name="navigationService">An instance of a class that inherits INavigationService.</param>
    /// <param name="dialogService">An instance of a class that inherits IPageDialogService.</param>
    public DevicePropertiesViewModel(INavigationService navigationService, IPageDialogService dialogService)
        : base(navigationService, dialogService)
    {
        // The field starts as the bare prefix so the user only types the host. The prefix on its
        // own counts as "no website" when saving and browsing.
        _website = WebSitePrefix;

        DeviceUsageSettingsCommand = new DelegateCommand(ExecuteDeviceUsageSettingsCommand)
            .ObservesCanExecute(() => CanExecuteDeviceUsageSettingsCommand);
        BrowseCommand = new DelegateCommand(ExecuteBrowseCommand);
        ReadGpsCommand = new DelegateCommand(ExecuteReadGpsCommand)
            .ObservesCanExecute(() => IsNotBusy);
        GeolocationCommand = new DelegateCommand(ExecuteGeolocationCommand)
            .ObservesCanExecute(() => IsNotBusy);
        ClearGpsCommand = new DelegateCommand(() => DeviceDto.SetLocationToNull())
            .ObservesCanExecute(() => IsNotBusy);
        UseGpsCommand = new DelegateCommand(ExecuteUseGpsCommand)
            .ObservesCanExecute(() => IsNotBusy);
        AdvancedPropertiesCommand = new DelegateCommand(ExecuteAdvancedPropertiesCommand)
            .ObservesCanExecute(() => IsNotBusy);
        AcceptCommand = new DelegateCommand(ExecuteAcceptCommand)
            .ObservesCanExecute(() => CanExecuteAcceptCommand);

        // The picker offers only these two usages, in this order.
        DeviceUsageValues = new XfPickerItemsSource();
        DeviceUsageValues.AddEnumValue(ShDeviceDto.DeviceUsage.None);
        DeviceUsageValues.AddEnumValue(ShDeviceDto.DeviceUsage.JerusalemLightRailStation);
    }

    #endregion

    #region Overridden Methods

    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        base.OnPropertyChanged(args);

        switch (args.PropertyName)
        {
            case nameof(IsBusy):
                // CanExecuteAcceptCommand reads IsBusy, and ObservesCanExecute only reacts to
                // raised notifications. Without this, Accept would stay enabled during a save.
                RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                break;
            case nameof(PtrBus):
                // A bus has no fixed position, so turning bus mode on drops any stored
                // coordinates. ReadGpsCommand also refuses to run in this mode.
                if (PtrBus)
                    DeviceDto?.SetLocationToNull();
                break;
            case nameof(DeviceDto):
                RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                RaisePropertyChanged(nameof(CanExecuteDeviceUsageSettingsCommand));

                if (DeviceDto != null)
                {
                    Website = string.IsNullOrWhiteSpace(DeviceDto.WebSite) ? WebSitePrefix : DeviceDto.WebSite;
                    // DevType 4 is a Ptr600 in bus mode (see the mapping in ExecuteAcceptCommand).
                    // If PtrBus flips to true here, the PtrBus branch above runs and clears the
                    // loaded location.
                    PtrBus = DeviceDto.DevType == 4;

                    // Forwards the DTO's own changes so Accept and the usage-settings button
                    // re-evaluate when ShortDescription or DevUsage are edited inside the DTO.
                    DeviceDto.PropertyChanged += (sender, eventArgs) =>
                    {
                        if (eventArgs.PropertyName.Equals("ShortDescription"))
                        {
                            RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                        }
                        else if (eventArgs.PropertyName.Equals("DevUsage"))
                        {
                            RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                            RaisePropertyChanged(nameof(CanExecuteDeviceUsageSettingsCommand));
                        }
                    };
                }

                break;
        }
    }

    #endregion

    #region Properties

    private const string WebSitePrefix = "https://";

    private string _website;

    public virtual XfPickerItemsSource DeviceUsageValues { get; }

    public virtual string Website
    {
        get => _website;
        set
        {
            if (string.Equals(_website, value))
                return;

            SetProperty(ref _website, value);
        }
    }

    /// <summary>
    /// Accept needs a loaded device with a non-empty short description, and no operation in
    /// progress.
    /// </summary>
    public virtual bool CanExecuteAcceptCommand => !IsBusy
                                                   && DeviceDto != null
                                                   && !string.IsNullOrEmpty(DeviceDto.ShortDescription);

    /// <summary>
    /// The settings popup only applies to the light rail station usage. A null DevUsage disables
    /// it.
    /// </summary>
    public virtual bool CanExecuteDeviceUsageSettingsCommand =>
        DeviceDto?.DevUsage != null && DeviceDto.DevUsage == (int)ShDeviceDto.DeviceUsage.JerusalemLightRailStation;

    private bool _ptrBus;

    public virtual bool PtrBus
    {
        get => _ptrBus;
        set
        {
            if (_ptrBus == value)
                return;

            SetProperty(ref _ptrBus, value);
        }
    }

    #endregion

    #region Commands

    public virtual DelegateCommand DeviceUsageSettingsCommand { get; }
    public virtual DelegateCommand BrowseCommand { get; }
    public virtual DelegateCommand ReadGpsCommand { get; }
    public virtual DelegateCommand GeolocationCommand { get; }
    public virtual DelegateCommand ClearGpsCommand { get; }
    public virtual DelegateCommand UseGpsCommand { get; }
    public virtual DelegateCommand AdvancedPropertiesCommand { get; }
    public virtual DelegateCommand AcceptCommand { get; }

    /// <summary>Executes AcceptCommand</summary>
    private async void ExecuteAcceptCommand()
    {
        try
        {
            IsBusy = true;

            // A light rail station usage must have its station setup filled in through the
            // settings popup before saving.
            if (DeviceDto.Usage == ShDeviceDto.DeviceUsage.JerusalemLightRailStation &&
                string.IsNullOrWhiteSpace(DeviceDto.DevUsageParam))
            {
                throw new Exception("The Light Rail Station setup is missing");
            }

            // A null calibration compares as false, so it passes and is sent as an empty string.
            // Zero and negatives are rejected.
            if (DeviceDto.DevBleCalibration <= 0)
                throw new Exception("BLE calibration must be greater than 0");
            // -255 itself is accepted. A null value passes and is sent empty.
            if (DeviceDto.DevBleIgnored < -255)
                throw new Exception("RSSI ignore value must be greater than -255");
            // The activation radius is required only when a location is set and GPS monitoring is
            // on. Null and 0 are both treated as missing.
            if (DeviceDto.Location != null && DeviceDto.DevGpsMonitoring)
            {
                if (DeviceDto.DevGpsActivationRadius == null || DeviceDto.DevGpsActivationRadius == 0)
                    throw new Exception("You must specify the Activation Radius when GPS Monitoring is enabled");
            }

            Website = Website.Trim();
            DeviceDto.WebSite = Website.Equals(WebSitePrefix) ? string.Empty : Website;

            // Unknown and Sh300 both map to 0, and Ptr600 maps to 4 in bus mode, otherwise 3. A
            // type not listed throws, which is reported by HandleException, and nothing is saved.
            switch (BleDeviceTypeParameter)
            {
                case BleDeviceType.Unknown:
                    DeviceDto.DevType = 0;
                    break;
                case BleDeviceType.PelvoNo:
                    DeviceDto.DevType = 1;
                    break;
                case BleDeviceType.CallHear:
                    DeviceDto.DevType = 2;
                    break;
                case BleDeviceType.Kontakt:
                    DeviceDto.DevType = 6;
                    break;
                case BleDeviceType.Ptr600:
                    DeviceDto.DevType = PtrBus ? 4 : 3;
                    break;
                case BleDeviceType.TrafficLight:
                    DeviceDto.DevType = 5;
                    break;
                case BleDeviceType.Sh300:
                    DeviceDto.DevType = 0;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(BleDeviceTypeParameter), BleDeviceTypeParameter,
                        "value not supported");
            }

            // The backend receives every field as a string. Nulls become empty strings, and
            // numbers use the invariant culture, so a latitude is sent as "31.5" even on a device
            // whose culture writes "31,5".
            var properties = new List<KeyValuePair<string, string>>
            {
                new("Identifier", DeviceDto.Identifier), new("DevType", DeviceDto.DevType.ToString()),
                new("ShortDescription", DeviceDto.ShortDescription), new("LongDescription", DeviceDto.LongDescription),
                new("Phone", DeviceDto.Phone), new("WebSite", DeviceDto.WebSite),
                new("DevUsage", DeviceDto.DevUsage == null ? string.Empty : DeviceDto.DevUsage.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevUsageParam", DeviceDto.DevUsageParam), new("DevUsageParam1", DeviceDto.DevUsageParam1),
                new("DevLocationLatitude",
                    DeviceDto.DevLocationLatitude == null
                        ? string.Empty
                        : DeviceDto.DevLocationLatitude.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevLocationLongitude",
                    DeviceDto.DevLocationLongitude == null
                        ? string.Empty
                        : DeviceDto.DevLocationLongitude.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevGpsMonitoring", DeviceDto.DevGpsMonitoring.ToString(CultureInfo.InvariantCulture)),
                new("DevGpsActivationRadius",
                    DeviceDto.DevGpsActivationRadius == null
                        ? string.Empty
                        : DeviceDto.DevGpsActivationRadius.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevBleCalibration",
                    DeviceDto.DevBleCalibration == null
                        ? string.Empty
                        : DeviceDto.DevBleCalibration.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevBleIgnored",
                    DeviceDto.DevBleIgnored == null
                        ? string.Empty
                        : DeviceDto.DevBleIgnored.Value.ToString(CultureInfo.InvariantCulture)),
                new("DevCaching", DeviceDto.DevCaching.ToString(CultureInfo.InvariantCulture))
            };

            // Id 0 marks a device not yet stored, which is inserted. Any other Id patches the
            // existing record.
            if (DeviceDto.Id == 0)
            {
                await TechnicianService!.InsertDeviceAsync(TechnicianSession, properties, CancellationToken.None);
            }
            else
            {
                await TechnicianService!.PatchDeviceAsync(TechnicianSession, DeviceDto.Id, properties, CancellationToken.None);
            }

            // Only reached when the insert or patch did not throw. On failure the screen stays
            // open with the user's edits.
            ChangesSaved();

            GoBack(null);
        }
        catch (Exception e)
        {
            HandleException(e);
        }
        finally
        {
            // Clearing IsBusy on the main thread lets the commands that observe it re-enable from
            // the UI thread after the awaits.
            Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
        }
    }

    /// <summary>Execute the DeviceUsageSettingsCommand</summary>
    private async void ExecuteDeviceUsageSettingsCommand()
    {
        // The command's CanExecute already limits this to the light rail usage. The check repeats
        // the rule at execution time.
        if (DeviceDto.Usage == ShDeviceDto.DeviceUsage.JerusalemLightRailStation)
        {
            var parameters = new NavigationParameters
            {
                { nameof(DeviceDto), DeviceDto },
            };

            await NavigationService!.NavigateAsync(nameof(Views.LightRailSettingsPopup), parameters);
        }
    }

    /// <summary>Executes BrowseCommand</summary>
    private async void ExecuteBrowseCommand()
    {
        try
        {
            // Nothing opens for an empty field or the bare prefix.
            if (!string.IsNullOrWhiteSpace(Website) && !Website.Equals(WebSitePrefix))
            {
                await Browser.OpenAsync(Website);
            }
        }
        catch (Exception e)
        {
            HandleException(e);
        }
    }

    /// <summary>Executes ReadGpsCommand</summary>
    private async void ExecuteReadGpsCommand()
    {
        // Ignores repeated taps while a GPS read or another operation is running.
        if (IsBusy)
            return;

        if (PtrBus)
        {
            ToastService.LongAlert("GPS location is not applicable for Ptr Bus.", false);
            return;
        }

        try
        {
            IsBusy = true;

            using var cts = new CancellationTokenSource();

            // A best-accuracy fix can take a while, so the user is warned first.
            ToastService.ShortAlert("Using the best GPS accuracy." + Environment.NewLine +
                             "Please be patient.", false);

            var location = await EvleVik.Helpers.XfEssentials.GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Best, cts.Token);

            // A null result leaves the existing coordinates untouched rather than clearing them.
            if (location != null)
            {
                DeviceDto.DevLocationLatitude = location.Latitude;
                DeviceDto.DevLocationLongitude = location.Longitude;
            }
        }
        catch (FeatureNotSupportedException e)
        {
            HandleException(e, "Geolocation feature not supported");
        }
        catch (FeatureNotEnabledException e)
        {
            HandleException(e, "Geolocation feature is not enabled");
        }
        catch (PermissionException e)
        {
            HandleException(e, "Geolocation permission is required");
        }
        catch (Exception e)
        {
            HandleException(e);
        }
        finally
        {
            Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
        }
    }

    /// <summary>Executes GeolocationCommand</summary>
    private async void ExecuteGeolocationCommand()
    {
        // An address lookup needs both coordinates. A half-filled location does nothing.
        if (IsBusy || !DeviceDto.DevLocationLatitude.HasValue || !DeviceDto.DevLocationLongitude.HasValue)
            return;

        try
        {
            IsBusy = true;

            var address = await LocationExtension.GetAddressAsync(new Location
            {
                Latitude = DeviceDto.DevLocationLatitude.Value,
                Longitude = DeviceDto.DevLocationLongitude.Value
            });

            await DisplayAlertAsync("Address", address, "Close");
        }
        catch (Exception e)
        {
            HandleException(e);
        }
        finally
        {
            Device.BeginInvokeOnMainThread(() => { IsBusy = false; });
        }
    }

    /// <summary>Executes UseGpsCommand</summary>
    private async void ExecuteUseGpsCommand()
    {
        // The popup receives the same DTO instance, so values it sets appear on this screen
        // without copying back.
        var parameters = new NavigationParameters { { nameof(DeviceDto), DeviceDto } };
        await NavigationService!.NavigateAsync(nameof(Views.UseGpsPopup), parameters);
    }

    /// <summary>Execute AdvancedPropertiesCommand</summary>
    private async void ExecuteAdvancedPropertiesCommand()
    {
        var parameters = new NavigationParameters { { nameof(DeviceDto), DeviceDto } };

        await NavigationService!.NavigateAsync(nameof(Views.AdvancedPropertiesPopup), parameters);
    }

    #endregion
}
