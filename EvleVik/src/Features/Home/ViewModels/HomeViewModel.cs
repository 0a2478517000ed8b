using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Utils;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Features.Admin.ViewModels;
using EvleVik.Features.Notifications.Services;
using EvleVik.Features.Transit.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.Net;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using SH.Shared.Dto;
using SH.Shared.Transit;
using Shiny;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Home.ViewModels
{
    public class HomeViewModel : DeviceBaseViewModel
    {
        private readonly ButtonDescription[] _buttonDescriptions =
        {
            new ButtonDescription(), new ButtonDescription(), new ButtonDescription()
        };

        private readonly DelegateCommand<string> _buttonClickedCommand;
        private readonly DelegateCommand<string> _buttonLongPressedCommand;
        private readonly DelegateCommand<string> _showInfoCommand;
        private readonly DelegateCommand _showDeviceMenuCommand;
        private readonly DelegateCommand _showDeviceMenuInfoCommand;
        private readonly DelegateCommand _nearDevicesCommand;
        private readonly DelegateCommand _compassCommand;
        private readonly DelegateCommand _transitCommand;
        private readonly DelegateCommand<object> _myLocationCommand;

        private readonly SemaphoreSlim _longPressedCommandSemaphore = new SemaphoreSlim(1);
        private CancellationTokenSource _geoCancellationToken;

        public HomeViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(
            navigationService, dialogService, DeviceMenuViewModel.CommandId.None)
        {
            MessagingCenter.Subscribe<object, AppMessage>(this, "AppMessage", DisplayAppMessage);

            // This runs before the commands are created, so the button descriptions are filled
            // from whatever device is current at construction time.
            ShDeviceChanged();

            _buttonClickedCommand = new DelegateCommand<string>(ExecuteButtonClickedCommand);
            _buttonLongPressedCommand = new DelegateCommand<string>(ExecuteButtonLongPressedCommand);
            _showInfoCommand = new DelegateCommand<string>(ExecuteShowInfoCommand);

            _showDeviceMenuCommand = new DelegateCommand(ExecuteShowDeviceMenuCommand);
            _showDeviceMenuInfoCommand = new DelegateCommand(() => { ToastService.LongAlert(DeviceMenuInfoText); });

            var devicesPage = XfConfig.UseTabbedPage ? "DevicesTabbedPage" : "NearDevicesPage";
            _nearDevicesCommand =
                new DelegateCommand(async () =>
                    await NavigationService.NavigateAsync(devicesPage, TransitionType.SlideFromTop).ConfigureAwait(false));

            _compassCommand = new DelegateCommand(async () =>
                {
                    await NavigationService.NavigateAsync("AroundMeTabbedPage", TransitionType.SlideFromTop)
                        .ConfigureAwait(false);
                })
                .ObservesCanExecute(() => CompassCommandEnabled);

            _transitCommand = new DelegateCommand(async () =>
            {
                // Only an explicit false blocks navigation. An unresolved service, which gives
                // null, still lets the user through to the stations page.
                if (App.ContainerProvider.Resolve<ITransitService>()?.IsFeatureAvailable == false)
                {
                    ToastService.LongAlert(AppResources.Transit_FeatureNotAvailable);
                    return;
                }

                await NavigationService.NavigateAsync("StationsTabbedPage").ConfigureAwait(false);
            });
            _myLocationCommand = new DelegateCommand<object>(ExecuteMyLocationCommand);

            // A shake uses the same command as the menu and passes "shake", which ends up as the
            // event data in the location log.
            Accelerometer.ShakeDetected += (sender, args) => { MyLocationCommand.Execute("shake"); };

            // Turn on accelerometer
            try
            {
                // Start is skipped when monitoring is already on, because Accelerometer.Start
                // throws in that case. A missing sensor is only reported to crash tracking.
                if (!Accelerometer.IsMonitoring)
                {
                    Accelerometer.Start(SensorSpeed.UI);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public virtual bool IsToolsCommandOpenAdminToolsMenu => IsAdministrator || IsTransitToolbarVisible;

        public static class MyStrings
        {
            public static string AdminTools => "Admin Tools";
            public static string PublicTransport => AppResources.HomePage_PublicTransport;
            public static string MyLocation => AppResources.HomePage_MyLocation;
        }

        /// <summary>
        /// The tools button opens the menu when the user is an admin or the transit toolbar is on.
        /// Otherwise it goes straight to the location lookup.
        /// </summary>
        protected override async void OnExecuteToolsCommand()
        {
            if (IsToolsCommandOpenAdminToolsMenu)
            {
                await OpenAdminToolsMenu().ConfigureAwait(false);
            }
            else
            {
                MyLocationCommand.Execute(null);
            }
        }

        private async Task OpenAdminToolsMenu()
        {
            var actions = new List<IActionSheetButton>();

            if (IsTransitToolbarVisible)
            {
                var showPublicTransport =
                    ActionSheetButton.CreateButton(MyStrings.PublicTransport, () => { TransitCommand.Execute(); });
                actions.Add(showPublicTransport);
            }

            // Admins see this entry in US English regardless of the app language.
            var myLocation = ActionSheetButton.CreateButton(IsAdministrator
                ? Translator.Translate("HomePage_MyLocation", null, new CultureInfo("en-US"))
                : MyStrings.MyLocation, () => { MyLocationCommand.Execute(null); });
            actions.Add(myLocation);

            if (IsAdministrator)
            {
                var showBleLogPopup = ActionSheetButton.CreateButton("BLE Log",
                    async () => { await NavigationService.NavigateAsync("BleLogPopup").ConfigureAwait(false); });
                actions.Add(showBleLogPopup);
            }

            if (IsAdministrator)
            {
                var showFakeGpsPopup = ActionSheetButton.CreateButton("Fake GPS", async () =>
                {
                    if (GeoLocatorHelper.FakeLocation != null)
                    {
                        FakeGpsViewModel.OnFakeLocationStarted(this);
                    }
                    else
                    {
                        await NavigationService.NavigateAsync("FakeGpsPopup").ConfigureAwait(false);
                    }
                });
                actions.Add(showFakeGpsPopup);
            }

            if (Account.Instance.IsBetaTester)
            {
                var show = ActionSheetButton.CreateButton("@BETA: Rss-News",
                    async () => { await NavigationService.NavigateAsync("RssFeedPage").ConfigureAwait(false); });
                actions.Add(show);
            }

            if (Account.Instance.IsBetaTester)
            {
                var show = ActionSheetButton.CreateButton("@BETA: Bus Driver Console", async () =>
                {
                    await NavigationService.NavigateAsync("DriverConsolePage").ConfigureAwait(false);
                });
                actions.Add(show);
            }

            if (Account.Instance.IsBetaTester)
            {
                var show = ActionSheetButton.CreateButton("@BETA: Jerusalem Light Rail", async () =>
                {
                    await NavigationService.NavigateAsync("LightRailMenuPage").ConfigureAwait(false);
                });
                actions.Add(show);
            }

            if (Account.Instance.IsBetaTester)
            {
                var show = ActionSheetButton.CreateButton("@BETA: Map", async () =>
                {
                    await NavigationService.NavigateAsync("MapPage").ConfigureAwait(false);
                });
                actions.Add(show);
            }

            if (IsSolvaNo)
            {
                var connectTo = ActionSheetButton.CreateButton("@dev: Connect To", async () =>
                {
                    var deviceId = await DisplayPromptAsync("Connect To", "Enter device identifier:",
                        initialValue: "aaaa");
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        // Input takes the form "id:seconds" or "id@seconds". The device connects
                        // after a delay, for example "abcd:2.5" waits 2.5 seconds. Input with more
                        // than one separator is passed through whole as the id.
                        var args = deviceId.Split(':', '@');
                        if (args.Length == 2)
                        {
                            deviceId = args[0];
                            if (double.TryParse(args[1], out var delay))
                            {
                                await Task.Delay(TimeSpan.FromSeconds(delay));
                            }
                        }

                        // The current device is cleared and the cache emptied before the manual
                        // set, so stale data for the previous device is not reused.
                        ShDevice.Current.Set((IBleDevice)null, ShDevice.Reason.ByUserRequest);
                        ShService.ClearCache();
                        ShDevice.Current.SetManually(deviceId);
                    }
                });
                // The Insert calls put the dev entries at the top. Light Rail is inserted at 0
                // last, so the order ends as Light Rail, Connect To, Technician, then the rest.
                actions.Insert(0, connectTo);
            }

            if (IsSolvaNo)
            {
                var technician = ActionSheetButton.CreateButton("@dev: Technician", async () =>
                {
                    var deviceId = await DisplayPromptAsync("Technician", "Enter device identifier:",
                        initialValue: "aaaa");
                    if (!string.IsNullOrEmpty(deviceId))
                    {
                        await NavigationService.NavigateAsync("TechnicianMenuPage", new NavigationParameters
                        {
                            { "DeviceIdentifierParameter", deviceId },
                            { "BleDeviceTypeParameter", BleDeviceType.PelvoNo }
                        });
                    }
                });
                actions.Insert(1, technician);
            }

            if (IsSolvaNo)
            {
                var info = ActionSheetButton.CreateButton("Application Info", async () =>
                {
                    var sb = new System.Text.StringBuilder();
                    sb.AppendLine(HttpService.BaseUrl);
                    sb.AppendLine($"{InformationViewModel.GetBuildDate("Asia/Jerusalem")}");
                    await DisplayAlertAsync("Build DateTime", sb.ToString(), "Close").ConfigureAwait(false);
                });
                actions.Add(info);
            }

            if (IsSolvaNo)
            {
                var lightRail = ActionSheetButton.CreateButton("@dev: Light Rail", async () =>
                {
                    await NavigationService.NavigateAsync("LightRailRoutePage").ConfigureAwait(false);
                });
                actions.Insert(0, lightRail);
            }

            // The cancel entry is added last so it always sits at the bottom of the sheet.
            actions.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));

            await DisplayActionSheetAsync(MyStrings.AdminTools, actions.ToArray()).ConfigureAwait(false);
        }

        protected override void OnShDevicePropertyChanged(string propertyName)
        {
            base.OnShDevicePropertyChanged(propertyName);
            if (propertyName == nameof(ShDevice.Identifier) || propertyName == nameof(ShDevice.DeviceDto))
            {
                ShDeviceChanged();
            }
        }

        private async void DisplayAppMessage(object sender, AppMessage arg)
        {
            bool result;
            // When there is no cancel button, the one-button alert cannot be declined, so it
            // always counts as accepted.
            if (string.IsNullOrWhiteSpace(arg.CancelButton) || string.IsNullOrEmpty(arg.CancelButton))
            {
                await DisplayAlertAsync(arg.Title, arg.Message, arg.AcceptButton);
                result = true;
            }
            else
            {
                result = await DisplayAlertAsync(arg.Title, arg.Message, arg.AcceptButton, arg.CancelButton);
            }

            if (result)
            {
                arg.MarkAsRead();

                if (!string.IsNullOrEmpty(arg.AcceptAction))
                {
                    await BrowseAsync(arg.AcceptAction, BrowserLaunchMode.External);
                }
            }
            else
            {
                // A declined message is marked as read only when Frequency is -1. Any other value
                // keeps it unread.
                if (arg.Frequency == -1)
                {
                    arg.MarkAsRead();
                }
            }
        }

        private async void ExecuteButtonClickedCommand(string arg)
        {
            if (arg != null && int.TryParse(arg, out var index))
            {
                var playAudio = false;

                var audioResource =
                    ShDevice.Current.DeviceDto
                        ?.FindAudioResourceByIndex(index, EvleVik.Helpers.Multilingual.XfLanguage.CurrentLangNameEnglish());
                if (audioResource != null &&
                    !audioResource.IsEmpty())
                {
                    // The current clip is stopped first so that repeated presses replace each
                    // other instead of overlapping.
                    AudioPlayer.Stop();
                    PlayAudioResource(audioResource);
                    playAudio = true;
                    ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                }

                var phoneNumber = ShDevice.Current.DeviceDto?.FindPhoneByIndex(index);
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    // A dialer failure is swallowed, so playAudio stays false and the press can
                    // still fall through to the empty-command toast.
                    try
                    {
                        await OpenPhoneDialer(phoneNumber, true);
                        playAudio = true;
                        ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                    }
                    catch (Exception)
                    {
                    }
                }

                var bleDevice = ShDevice.Current.BleDevice;
                // Without a BLE connection the audio and phone actions above still run. Only a
                // cluster master can go further, by opening the cluster page for this button;
                // otherwise the press ends here.
                if (bleDevice == null)
                {
                    if (ShDevice.Current.DeviceDto is ShDeviceDto deviceDto &&
                        deviceDto.IsClusterMaster &&
                        deviceDto.NavigateToClusterPage(index))
                    {
                        var navBackParams = new NavigationParameters { { "ClusterDtoParameter", deviceDto } };
                        await NavigationService.NavigateAsync("ClusterPage", default(TransitionType), navBackParams);
                    }

                    return;
                }

                // The index string maps straight onto the button enum, so the XAML parameter
                // values must match the enum's numbering.
                var btn = (ButtonCommand.Button)index;

                // PelvoNo handles internally the sending of button commands
                if (ShDevice.Current.BleDevice is PelvoNo pelvoNo)
                {
                    SendButtonCommandToPelvoNo(pelvoNo, playAudio, btn, false);
                    return;
                }

                var command = bleDevice.NewButtonCommand(btn);

                // A command counts as empty only when nothing else reacted. If audio played or the
                // dialer opened, an empty BLE command is skipped silently and not reported.
                if (!playAudio && command.IsNullCommand())
                {
                    ToastService.LongAlert($"Button command is empty");
                    LogBleCommand(command, true, "ignored");
                    return;
                }

                // The command is built before the password check and handed to the password page,
                // which sends it after the password is entered.
                if (bleDevice.IsPasswordProtected(btn))
                {
                    ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                    await NavigationService
                        .NavigateAsync("PasswordPage", TransitionType.SlideFromRight,
                            new NavigationParameters { { "IBleCommand", command } });
                }
                else
                {
                    // Only Button1 on a traffic light broadcasts this message. It is sent before
                    // the BLE command, so subscribers see it even if sending fails.
                    if (ShDevice.Current.BleDevice is TrafficLight && btn == ButtonCommand.Button.Button1)
                    {
                        MessagingCenter.Send<object, string>(this, XfMessages.TrafficLightCommandSent,
                            command.BleDevice.Identifier);
                    }

                    SendCommandToBle(command, false);
                }
            }
        }

        private async void ExecuteButtonLongPressedCommand(string arg)
        {
            if (arg != null && int.TryParse(arg, out var index))
            {
                // Buttons are numbered from 1 but the array from 0, so button N reads slot N-1.
                // The check only guards the upper end: with three slots, index 3 passes (3 > 2)
                // and index 4 is refused (3 > 3 is false). Index 0 or below passes and fails on
                // the array access.
                if (ButtonDescriptions.Length > index - 1)
                {
                    var description = ButtonDescriptions[index - 1].LongDescription;
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        // A zero timeout makes this a try-acquire: when a description alert is
                        // already showing, a second long press is dropped rather than queued, so
                        // alerts never stack.
                        if (await _longPressedCommandSemaphore.WaitAsync(TimeSpan.FromMilliseconds(0)))
                        {
                            var title = string.IsNullOrWhiteSpace(ButtonDescriptions[index - 1].ShortDescription)
                                ? $"BUTTON {index}"
                                : ButtonDescriptions[index - 1].ShortDescription;

                            await PageDialogService.DisplayAlertAsync(title, description, "OK");

                            // The release is not in a finally, so if the alert throws, the
                            // semaphore stays taken and later long presses show nothing.
                            _longPressedCommandSemaphore.Release();
                        }
                    }
                }
            }
        }

        private async void ExecuteShowDeviceMenuCommand()
        {
            if (DeviceMenuCommandEnabled)
            {
                // A bus station with no stop code falls through to the generic device menu.
                if (ShDevice.Current.DeviceUsage == ShDeviceDto.DeviceUsage.BusStation)
                {
                    var devNum = ShDevice.Current.DeviceDto?.DevUsageParam;
                    if (!string.IsNullOrEmpty(devNum))
                    {
                        await NavigationService.NavigateAsync("NextArrivalsPage", new NavigationParameters
                        {
                            { "StopCodeParameter", devNum }
                        }).ConfigureAwait(false);
                        return;
                    }
                }

                if (ShDevice.Current.DeviceUsage == ShDeviceDto.DeviceUsage.Bus)
                {
                    var getOffTheBus = await PageDialogService
                        .DisplayAlertAsync("Get Off The Bus", "Do you want to get off the bus?", "Yes", "No");
                    if (getOffTheBus)
                    {
                        await App.ContainerProvider.Resolve<IDriverConsoleService>().GettingOffTheBus();
                    }

                    return;
                }

                await NavigationService.NavigateAsync("DeviceMenuPage", TransitionType.SlideFromBottom)
                    .ConfigureAwait(false);
            }
        }

        private void ExecuteShowInfoCommand(string arg)
        {
            if (arg != null && int.TryParse(arg, out var index))
            {
                if (ButtonDescriptions.Length > index - 1)
                {
                    var description = ButtonDescriptions[index - 1].Description;
                    if (!string.IsNullOrWhiteSpace(description))
                    {
                        ToastService.LongAlert(description);
                    }
                }
            }
        }

        private void ShDeviceChanged()
        {
            // Descriptions are rebuilt for every slot on each device change. Slots with no
            // matching DTO button are blanked, so text from a previous device never lingers.
            for (var i = 0; i < ButtonDescriptions.Length; i++)
            {
                string shortDescription;

                // Locate the button in the DTO as a help for A11Y
                var button = ShDevice.Current.DeviceDto?.FindButtonByIndex(i + 1);
                if (button != null)
                {
                    ButtonDescriptions[i].ShortDescription = button.ShortDescription;
                    ButtonDescriptions[i].LongDescription = button.LongDescription;
                    ButtonDescriptions[i].Phone = button.Phone;
                    shortDescription = button.ShortDescription;
                }
                else
                {
                    ButtonDescriptions[i].ShortDescription = string.Empty;
                    ButtonDescriptions[i].LongDescription = string.Empty;
                    ButtonDescriptions[i].Phone = string.Empty;
                    shortDescription = string.Empty;
                }

                // With no device, each button reads its number followed by the no-devices text,
                // for example "2" + separator + text. With a device, it falls back to the bare
                // number when there is no short description.
                if (ShDevice.Current.IsNull)
                {
                    ButtonDescriptions[i].AccessibilityName =
                        string.Join(XfConfig.AccessibilitySeparator, $"{i + 1}", Translator.NoDevicesAvailable);
                }
                else
                {
                    ButtonDescriptions[i].AccessibilityName =
                        string.IsNullOrEmpty(shortDescription) ? $"{i + 1}" : shortDescription;
                }
            }

            // These computed properties depend on the current device and do not raise change
            // notifications on their own, so they are raised here.
            RaisePropertyChanged(nameof(DeviceMenuCommandEnabled));
            RaisePropertyChanged(nameof(DeviceMenuIcon));
            RaisePropertyChanged(nameof(DeviceMenuInfoText));
            RaisePropertyChanged(nameof(CompassCommandEnabled));
        }

        public virtual ButtonDescription[] ButtonDescriptions => _buttonDescriptions;

        public virtual DelegateCommand<string> ButtonClickedCommand => _buttonClickedCommand;
        public virtual DelegateCommand<string> ButtonLongPressedCommand => _buttonLongPressedCommand;
        public virtual DelegateCommand<string> ShowInfoCommand => _showInfoCommand;

        public virtual DelegateCommand ShowDeviceMenuCommand => _showDeviceMenuCommand;
        public virtual DelegateCommand ShowDeviceMenuInfoCommand => _showDeviceMenuInfoCommand;
        public virtual DelegateCommand NearDevicesCommand => _nearDevicesCommand;
        public virtual DelegateCommand CompassCommand => _compassCommand;

        public virtual DelegateCommand TransitCommand => _transitCommand;
        public virtual DelegateCommand<object> MyLocationCommand => _myLocationCommand;

        public virtual bool DeviceMenuCommandEnabled => !ShDevice.Current.IsNull;

        public virtual string DeviceMenuIcon
        {
            get
            {
                if (ShDevice.Current.IsNull)
                {
                    return null;
                }

                switch (ShDevice.Current.DeviceUsage)
                {
                    case ShDeviceDto.DeviceUsage.Bus:
                        return FontAwesome.FAUserTie;
                    case ShDeviceDto.DeviceUsage.BusStation:
                        return FontAwesome.FABus;
                    default:
                        return FontAwesome.FABars;
                }
            }
        }

        public virtual string DeviceMenuInfoText
        {
            get
            {
                if (ShDevice.Current.IsNull)
                {
                    // The menu button is announced as button 4, following the three numbered
                    // device buttons.
                    return string.Join(XfConfig.AccessibilitySeparator, $"{4}", Translator.NoDevicesAvailable);
                }

                switch (ShDevice.Current.DeviceUsage)
                {
                    case ShDeviceDto.DeviceUsage.BusStation:
                        return "Select to get Next Arrivals";
                    case ShDeviceDto.DeviceUsage.Bus:
                        return "Select if you want to get off the bus";
                    default:
                        return string.Join(XfConfig.AccessibilitySeparator, $"{4}", AppResources.HomePage_DeviceMenu);
                }
            }
        }

        public virtual bool CompassCommandEnabled => true;

        protected override async void OnExecuteNavigationCommand()
        {
            await NavigationService.NavigateAsync("AppMenuPage", TransitionType.SlideFromLeft)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Visibility flags and the current device may have changed on other pages, so they and the
        /// button descriptions are refreshed each time the page appears. A failed notification
        /// permission request is only reported to crash tracking.
        /// </summary>
        public override async void OnViewAppearing()
        {
            try
            {
                base.OnViewAppearing();
                ShDeviceChanged();
                RaisePropertyChanged(nameof(IsAdministrator));
                RaisePropertyChanged(nameof(IsTransitToolbarVisible));
                RaisePropertyChanged(nameof(IsTransitButtonVisible));
                RaisePropertyChanged(nameof(DeviceMenuCommandEnabled));
                RaisePropertyChanged(nameof(DeviceMenuIcon));
                RaisePropertyChanged(nameof(CompassCommandEnabled));

                await ShinyHost.Resolve<INotificationService>().RequestAccess();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public virtual bool IsTransitToolbarVisible =>
            Settings.Transit && AppSettings.Instance.TransitButton == TransitButton.Toolbar;

        public virtual bool IsTransitButtonVisible =>
            Settings.Transit && AppSettings.Instance.TransitButton == TransitButton.Button;

        private async void ExecuteMyLocationCommand(object eventData)
        {
            // A non-null token means a lookup is already running. Shakes and taps that arrive
            // meanwhile are dropped, so only one location toast sequence plays at a time.
            if (_geoCancellationToken != null)
            {
                return;
            }

            var status = false;

            try
            {
                try
                {
                    // The field is assigned here and reset in the outer finally, so the guard
                    // clears even when the lookup returns early or throws.
                    using (_geoCancellationToken = new CancellationTokenSource())
                    {
                        ToastService.ShortAlert(Translator.FindingYourLocation);

                        var location =
                            await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Default,
                                _geoCancellationToken.Token);
                        if (location == null)
                        {
                            // An empty location ends the command with no toast to the user. The
                            // finally still logs the event, with a result of 0.
                            return;
                        }

                        var address = await location.GetAddressAsync();
                        ToastService.LongAlert(address);
                        status = true;
                    }
                }
                catch (Exception ex)
                {
                    HandleLongTaskException(ex, false);
                }
            }
            finally
            {
                // The using block has already disposed the source on the normal path, so this
                // second dispose matters only when it failed before the block was entered.
                _geoCancellationToken?.Dispose();
                _geoCancellationToken = null;

                // One log entry is written for every lookup attempt, whether it succeeded, failed
                // or returned early. Lookups dropped by the busy guard return before this try and
                // are not logged. eventData records the trigger, for example "shake" from the
                // accelerometer; menu entries pass null.
                ShBaseViewModel.HttpLogger.Log(new ServiceLogDto
                {
                    ServiceReqId = App.AppServiceReq.Id,
                    ServiceReqGuid = App.AppServiceReq.Guid,
                    EventId = "GetMyLocation",
                    EventData = eventData?.ToString(),
                    EventTimeSpan = ServiceLogDto.FormattedElapsedTime((DateTime?) App.AppStartupTime),
                    Result = status ? 1 : 0
                });
            }
        }
    }
}
