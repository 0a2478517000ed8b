using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Humanizer;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Features.LightRail.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using SH.Shared.Transit.ObtenexLightRail;
using Xamarin.Essentials;

namespace EvleVik.Features.Technician.ViewModels
{
    public class LightRailSettingsViewModel : DeviceBasePopupViewModel
    {
        private const string SelectStationTitle = "בחר תחנה:";

        private readonly ILightRailService _lightRailService;

        public LightRailSettingsViewModel(INavigationService navigationService, IPageDialogService dialogService,
            ILightRailService lightRailService) : base(
            navigationService, dialogService)
        {
            Title = ShDeviceDto.JerusalemLightRailStation.GetDescription().Humanize().Transform(To.TitleCase);
            _lightRailService = lightRailService;

            SelectStationCommand = new Prism.Commands.DelegateCommand(ExecuteSelectStationCommand)
                .ObservesCanExecute(() => IsNotBusy);

            SelectDeviceLocationCommand = new Prism.Commands.DelegateCommand(ExecuteSelectDeviceLocationCommand)
                .ObservesCanExecute(() => IsNotBusy);
        }

        /// <summary>
        /// Holds the stop chosen for this device. It is written back to the device only when
        /// navigating away, never while the popup is open.
        /// </summary>
        private ObtenexStopDto _selectedStop;

        public virtual ObtenexStopDto SelectedStop
        {
            get => _selectedStop;
            set
            {
                if (Equals(_selectedStop, value)) return;
                SetProperty(ref _selectedStop, value);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                IsBusy = true;

                // Routes must be loaded before a stored stop can be matched back to a SelectedStop
                // object. Both menus rely on _routes, which stays null if this call throws.
                _routes = await _lightRailService.GetRoutesAsync(CancellationToken.None);
                // DevUsageParam holds the saved stop id. If it is empty, the popup opens with no
                // stop selected.
                if (!string.IsNullOrEmpty(DeviceDto?.DevUsageParam))
                {
                    // The first route that contains the id wins, so a stop id shared by two routes
                    // resolves to the earlier route's stop.
                    foreach (var route in _routes)
                    {
                        var stop = route.FindStopById(DeviceDto.DevUsageParam);
                        if (stop == null) continue;
                        SelectedStop = stop;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                HandleLongTaskException(e, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The device is updated when leaving, not when a stop is picked, so every menu choice only
        /// changes SelectedStop until then.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (DeviceDto != null)
            {
                // A cleared selection writes a null stop id. The short and long descriptions keep
                // their previous values in that case.
                DeviceDto.DevUsageParam = SelectedStop?.StopId;
                if (SelectedStop != null)
                {
                    DeviceDto.ShortDescription = SelectedStop.StopName;
                    DeviceDto.LongDescription = SelectedStop.StopNameWithDirection;
                }
            }

            base.OnNavigatedFrom(parameters);
        }

        private List<ObtenexRouteDto> _routes;
        public virtual DelegateCommand SelectStationCommand { get; }

        /// <summary>
        /// Builds the top-level menu: the nearby option first, then one list per route, then Clear
        /// when a stop is set, and Close last.
        /// </summary>
        private async void ExecuteSelectStationCommand()
        {
            var actionSheetButtons = new List<IActionSheetButton>();

            var selectNearbyStationButton = ActionSheetButton.CreateButton("אני נמצא בתחנה",
                async () => { await SelectNearbyStation(); });
            actionSheetButtons.Add(selectNearbyStationButton);

            // If the routes failed to load, only the nearby option and Close are offered.
            if (_routes != null)
            {
                foreach (var route in _routes)
                {
                    var selectStationButton =
                        ActionSheetButton.CreateButton(string.Join(" ", "רשימת התחנות", route.RouteName),
                            async () => { await SelectStation(route); });
                    actionSheetButtons.Add(selectStationButton);
                }
            }

            if (SelectedStop != null)
            {
                actionSheetButtons.Add(ActionSheetButton.CreateDestroyButton("Clear", () => { SelectedStop = null; }));
            }

            actionSheetButtons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));

            await DisplayActionSheetAsync(SelectStationTitle, actionSheetButtons.ToArray());
        }

        /// <summary>
        /// IsBusy stays true until the dialogs below close, which disables both commands through
        /// ObservesCanExecute. The finally clears it on every return path.
        /// </summary>
        private async Task SelectNearbyStation()
        {
            try
            {
                IsBusy = true;

                ToastService.ShortAlert(string.Concat("Find your location.", System.Environment.NewLine, "Please be patient."), false);

                var location = await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Best, CancellationToken.None);

                // With no location fix the method returns without telling the user.
                if (location == null) return;

                var address = await location.GetAddressAsync();

                var dialogResult = await DisplayAlertAsync("Your Location", address, "Continue", "Cancel");

                // The user can reject the resolved address before any stop search runs.
                if (!dialogResult) return;

                var actionSheetButtons = new List<IActionSheetButton>();

                foreach (var route in _routes ?? new List<ObtenexRouteDto>())
                {
                    // Each route is searched on its own, so the same station can appear once per
                    // route with its direction in the label.
                    foreach (var stop in route.FindNearby(location, 0.05))
                    {
                        var selectStationButton =
                            ActionSheetButton.CreateButton(stop.StopNameWithDirection, () => { SelectedStop = stop; });
                        actionSheetButtons.Add(selectStationButton);
                    }
                }

                // If no route yields a nearby stop, the user is told, and no selection menu is
                // shown.
                if (!actionSheetButtons.Any())
                {
                    await DisplayAlertAsync("", "אנחנו לא רואים אותך בתחנה", "Close");
                    return;
                }

                actionSheetButtons.Add(
                    ActionSheetButton.CreateCancelButton("Close", () => { }));

                await DisplayActionSheetAsync(
                    SelectStationTitle, actionSheetButtons.ToArray());
            }
            catch (Exception e)
            {
                HandleLongTaskException(e, true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Lists every stop of one route by plain name. Picking one replaces SelectedStop.
        /// </summary>
        private async Task SelectStation(ObtenexRouteDto route)
        {
            var actionSheetButtons = new List<IActionSheetButton>();
            foreach (var stop in route.Stops)
            {
                var selectStationButton =
                    ActionSheetButton.CreateButton(stop.StopName, () => { SelectedStop = stop; });
                actionSheetButtons.Add(selectStationButton);
            }

            actionSheetButtons.Add(
                ActionSheetButton.CreateCancelButton("Close", () => { }));


            var title = string.Join(" ", "בחר מרשימת התחנות", route.RouteName);
            await DisplayActionSheetAsync(
                $"{title}:", actionSheetButtons.ToArray());
        }

        public virtual DelegateCommand SelectDeviceLocationCommand { get; }

        /// <summary>
        /// Stores the platform position in DevUsageParam1 as soon as it is picked, unlike the stop,
        /// which waits for navigation away.
        /// </summary>
        private async void ExecuteSelectDeviceLocationCommand()
        {
            var actionSheetButtons = new List<IActionSheetButton>();
            (string label, string value)[] locationTypes =
            {
                ("בתחילת הרציף עם כיוון הנסיעה", "בתחילת הרציף"),
                ("בסוף הרציף עם כיוון הנסיעה", "בסוף הרציף"),
                ("במרכז הרציף", "במרכז הרציף"),
                ("אחר", "אחר")
            };

            for (var index = 0; index < locationTypes.Length; index++)
            {
                var (label, value) = locationTypes[index];
                var button = ActionSheetButton.CreateButton(label, () => { DeviceDto.DevUsageParam1 = value; });
                actionSheetButtons.Add(button);
            }

            // Clear appears only when a position is already set.
            if (!string.IsNullOrEmpty(DeviceDto.DevUsageParam1))
            {
                actionSheetButtons.Add(ActionSheetButton.CreateDestroyButton("Clear",
                    () => { DeviceDto.DevUsageParam1 = null; }));
            }

            actionSheetButtons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));

            await DisplayActionSheetAsync("Select location at the station:", actionSheetButtons.ToArray());
        }
    }
}
