using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

using Plugin.BluetoothLE;

using EvleVik.BLE.Commands;
using EvleVik.BLE.Commands.CallHear;
using EvleVik.BLE.Commands.PelvoNo;
using EvleVik.BLE.Commands.TrafficLight;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Utils;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Features.NearDevices.Views;
using EvleVik.Features.LightRail.Views;
using EvleVik.Views.PasswordViews;
using EvleVik.Features.Technician.ViewModels;
using EvleVik.Features.Technician.Views;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Xamarin.Essentials;

namespace EvleVik.Features.NearDevices.ViewModels
{
    /// <summary>
    /// View model class for the nearby Bluetooth devices page.
    /// </summary>
    public class NearDevicesViewModel : ShBaseViewModel
    {
        private readonly DelegateCommand<IBleDevice> _openBleDeviceMenuCommand;
        private readonly DelegateCommand<IBleDevice> _technicianCommand;
        private IBleDevice _selectedItem;
        private readonly DelegateCommand _openBleSettingsCommand;
        private readonly DelegateCommand<IBleDevice> _activateBleDeviceCommand;
        private readonly DelegateCommand<IBleCommand> _sendBleCommand;
        private readonly DelegateCommand _farDevicesCommand;

        /// <summary>
        /// Gets the OpenBleDeviceMenuCommand where different types of BLE
        /// actions are performed on the provided object.
        /// </summary>
        public virtual DelegateCommand<IBleDevice> OpenBleDeviceMenuCommand => _openBleDeviceMenuCommand;

        /// <summary>
        /// Gets the TechnicianCommand used to open the TechnicianMenuPage using the provided BleDevice
        /// object.
        /// </summary>
        public virtual DelegateCommand<IBleDevice> TechnicianCommand => _technicianCommand;

        private async void OpenBleDeviceMenu(IBleDevice device)
        {
            // A null device shows an alert and builds no menu, because every button below reads
            // the device's identifier, type or name.
            if (device == null)
            {
                await PageDialogService.DisplayAlertAsync("No device", "", "Cancel");
                return;
            }

            var title = device.FriendlyName;

            var actionButtons = new List<IActionSheetButton>();

            // Type checks run in order and the first match wins. A device matching none of the
            // named types gets three generic buttons, Button1 to Button3, built from
            // NewButtonCommand.
            if (device is CallHear callHear)
            {
                var buttons = CallHearActionButtons(callHear);

                actionButtons.AddRange(buttons);
            } 
            else if (device is TrafficLight trafficLight)
            {
                var buttons = TrafficLightActionButtons(trafficLight);

                actionButtons.AddRange(buttons);
            }
            else if (device is KontaktBeacon)
            {
            }
            else if (device is Sh300 sh300)
            {
                var buttons = Sh300ActionButtons(sh300);

                actionButtons.AddRange(buttons);
            }
            else
            {
                var actionButtonIds = new[]
                {
                    ButtonCommand.Button.Button1,
                    ButtonCommand.Button.Button2,
                    ButtonCommand.Button.Button3
                };

                for (int i = 0; i < actionButtonIds.Length; i++)
                {
                    // The id is copied into a local inside the loop so each lambda keeps its own
                    // button rather than reading the array at click time.
                    var buttonId = actionButtonIds[i];

                    var actionButton = ActionSheetButton.CreateButton($"Button-{(int)buttonId}", () =>
                    {
                        ExecuteBleCommand(device.NewButtonCommand(buttonId));
                    });

                    actionButtons.Add(actionButton);
                }
            }

            // PelvoNo devices get Stop Playing and Beep after their type-specific buttons, so
            // these two always follow the buttons added by the chain above.
            if (device is PelvoNo pelvoNo)
            {
                var stopPlayingButton = ActionSheetButton.CreateButton("Stop Playing", () =>
                {
                    ExecuteBleCommand(new StopPlayingCommand(pelvoNo));
                });

                var beepButton = ActionSheetButton.CreateButton("Beep", () =>
                {
                    ExecuteBleCommand(new BeepCommand(pelvoNo));
                });

                actionButtons.Add(stopPlayingButton);
                actionButtons.Add(beepButton);
            }

            var proximityButtonCalculator = ActionSheetButton.CreateButton("RSSI Proximity Calculator", async () =>
            {
                // The proximity and calibration pages receive the device identifier and type, not
                // the device object. The Sh300 page receives the object itself under
                // "Sh300Parameter".
                await NavigationService.NavigateAsync
                (
                    nameof(ProximityCalcPage),
                    new NavigationParameters
                    {
                        { "DeviceIdentifierParameter", device.Identifier },
                        { "BleDeviceTypeParameter", device.BleDeviceType }
                    }
                );
            });

            actionButtons.Add(proximityButtonCalculator);

            var calibrationButton = ActionSheetButton.CreateButton(BleCalibrationViewModel.FriendlyName, async () =>
            {
                await NavigationService.NavigateAsync
                (
                    nameof(BleCalibrationPage),
                    new NavigationParameters
                    {
                        { "DeviceIdentifierParameter", device.Identifier },
                        { "BleDeviceTypeParameter", device.BleDeviceType }
                    }
                );
            });

            actionButtons.Add(calibrationButton);

            var diagnosticsButton = ActionSheetButton.CreateButton("Technician Setup", () =>
            {
                TechnicianCommand.Execute(device);
            });

            actionButtons.Add(diagnosticsButton);

            // placeholder button in case list is empty.
            if (!actionButtons.Any())
            {
                var placeHolderButton = ActionSheetButton.CreateButton("Nothing to Try", () => { });

                actionButtons.Add(placeHolderButton);
            }

            // Activate and Close always come last, after any placeholder, so they keep the destroy
            // and cancel slots at the end of the sheet.
            var activateButton = ActionSheetButton.CreateDestroyButton("Activate", () =>
            {
                ActivateBleDevice(device);
            });

            actionButtons.Add(activateButton);
            actionButtons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));

            await DisplayActionSheetAsync(title, actionButtons.ToArray());
        }

        private IEnumerable<IActionSheetButton> TrafficLightActionButtons(TrafficLight trafficLight)
        {
            var button1 = ActionSheetButton.CreateButton("Button-1 (short pulse)", () =>
            {
                ExecuteBleCommand(trafficLight.NewButtonCommand(ButtonCommand.Button.Button1));
            });

            var button2 = ActionSheetButton.CreateButton("Increase Volume (long pulse)", () =>
            {
                ExecuteBleCommand(new LongPulse(trafficLight));
            });

            var convertButton = ActionSheetButton.CreateButton("Convert to Call-Hear", () =>
            {
                const string title = "Convert?";
                const string message = "Traffic-Light to Call-Hear";
                const string acceptButton = "Yes";
                const string cancelButton = "No";

                // Conversion always goes through the confirmation overload, so nothing is sent
                // unless the user accepts the "Convert?" alert.
                var bleCommand = new EvleVik.BLE.Commands.BasedOnCH.ChangeDeviceType(trafficLight, BleDeviceType.CallHear);

                ExecuteBleCommand(bleCommand, message, title, acceptButton, cancelButton);
            });

            return new[] { button1, button2, convertButton };
        }

        private IEnumerable<IActionSheetButton> CallHearActionButtons(CallHear callHear)
        {
            var button1 = ActionSheetButton.CreateButton("Button-1 (Door Bell)", () =>
            {
                ExecuteBleCommand(callHear.NewButtonCommand(ButtonCommand.Button.Button1));
            });

            var button2 = ActionSheetButton.CreateButton("Button-2 (Door Open)", () =>
            {
                ExecuteBleCommand(callHear.NewButtonCommand(ButtonCommand.Button.Button2));
            });

            var resetButton = ActionSheetButton.CreateButton("Reset passwords", async () =>
            {
                // Reset is refused while password protection is on. The user must disable it
                // first, and only then is the reset confirmed with the PIN1 and PIN2 values shown
                // in the message.
                if (callHear.HasPassword)
                {
                    await PageDialogService.DisplayAlertAsync("Reset passwords", "You must disable password protection before calling reset password", "Close");

                    return;
                }

                const string title = "Reset passwords";
                const string acceptButton = "Reset";
                const string cancelButton = "Cancel";

                string message = $"PIN1: {CallHear.Pin1}{Environment.NewLine}PIN2: {CallHear.Pin2}";

                ExecuteBleCommand(new ResetPasswords(callHear), message, title, acceptButton, cancelButton);
            });

            var changePasswordButton = ActionSheetButton.CreateButton("Change Password", () =>
            {
                ExecuteBleCommand(new ChangePassword(callHear));
            });

            var enablePassword = ActionSheetButton.CreateButton("Enable Password", async () =>
            {
                // The confirmation is asked only when protection is currently off. If HasPassword
                // is already true, EnablePassword(true) is sent with no prompt.
                if (!callHear.HasPassword)
                {
                   var result = await PageDialogService.DisplayAlertAsync("Enable Password", "Please make sure you have the correct password before enabling password protection.", "OK", "Cancel");

                    if (!result)
                        return;
                }

                var bleCommand = new EnablePassword(callHear, true);

                ExecuteBleCommand(bleCommand);
            });

            var disablePassword = ActionSheetButton.CreateButton("Disable Password", async () =>
            {
                // Disabling is skipped with an alert when protection is already off, so
                // EnablePassword(false) is only sent for a protected device.
                if (!callHear.HasPassword)
                {
                    await PageDialogService.DisplayAlertAsync("Disable Password", "Password protection is already disabled.", "Close");

                    return;
                }

                var bleCommand = new EnablePassword(callHear, false);

                ExecuteBleCommand(bleCommand);
            });

            var convertButton = ActionSheetButton.CreateButton("Convert to Traffic-Light", () =>
            {
                const string title = "Convert?";
                const string message = "Call-Hear to Traffic-Light";
                const string acceptButton = "Yes";
                const string cancelButton = "No";

                var bleCommand = new EvleVik.BLE.Commands.BasedOnCH.ChangeDeviceType(callHear, BleDeviceType.TrafficLight);

                ExecuteBleCommand(bleCommand, message, title, acceptButton, cancelButton);
            });

            return new[] { button1, button2, resetButton, changePasswordButton, enablePassword, disablePassword, convertButton };
        }

        private IEnumerable<IActionSheetButton> Sh300ActionButtons(Sh300 sh300)
        {
            var sh300Page = ActionSheetButton.CreateButton("SH300 Control Page", async () =>
            {
                await NavigationService.NavigateAsync
                (
                    nameof(Sh300Page),
                    new NavigationParameters
                    {
                        { "Sh300Parameter", sh300 }
                    }
                );
            });

            return new[] { sh300Page };
        }

        /// <summary>
        /// Unlike the menu, this command accepts a null device. It then passes a null identifier
        /// and the default BleDeviceType instead of throwing.
        /// </summary>
        private async void ExecuteTechnicianCommand(IBleDevice device)
        {
            await NavigationService.NavigateAsync
            (
                nameof(TechnicianMenuPage),
                new NavigationParameters
                {
                    { "DeviceIdentifierParameter", device?.Identifier },
                    { "BleDeviceTypeParameter", device?.BleDeviceType ?? default(BleDeviceType) }
                }
            );
        }

        /// <summary>
        /// Gets or sets the selected BleDevice object.
        /// </summary>
        public virtual IBleDevice SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        /// <summary>
        /// Gets the OpenBleSettingsCommand where the Bluetooth settings
        /// menu is opened to adjust the radio options.
        /// </summary>
        public virtual DelegateCommand OpenBleSettingsCommand => _openBleSettingsCommand;

        /// <summary>
        /// Gets the ActivateBleDeviceCommand intended using the Activate button
        /// that is display in the selected BleDevice bottom sheet.
        /// </summary>
        public virtual DelegateCommand<IBleDevice> ActivateBleDeviceCommand => _activateBleDeviceCommand;

        /// <summary>
        /// Gets the Send BleCommand.
        /// </summary>
        public virtual DelegateCommand<IBleCommand> SendBleCommand => _sendBleCommand;

        /// <summary>
        /// Gets the FarDevicesCommand that navigates to the far devices page.
        /// </summary>
        public virtual DelegateCommand FarDevicesCommand => _farDevicesCommand;

        public override string HelpText
        {
            get
            {
                if (XfConfig.UseTabbedPage)
                {
                    // In tabbed mode the help text joins the MoreDevices and NearDevices texts on
                    // separate lines instead of using the base help.
                    var lines = new[] { Translator.MoreDevices, Translator.NearDevices };

                    return string.Join(Environment.NewLine, lines);
                }

                return base.HelpText;
            }
        }

        /// <summary>
        /// Constructor that instigates the title of the page intended to use 
        /// this view model.
        /// </summary>
        /// <param name="navigationService"><see cref="INavigationService"/></param>
        /// <param name="dialogService"><see cref="IPageDialogService"/></param>
        public NearDevicesViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            // The title is first set here. In non-tabbed mode it is later kept in step with the
            // scanner by the handler below.
            Title = XfConfig.UseTabbedPage ? Translator.MoreDevices : ViewModelTitle();

            _openBleSettingsCommand = new DelegateCommand(() =>
            {
                try
                {
                    // Settings are opened only on adapters that report the OpenSettings feature.
                    // Any exception from the adapter is swallowed, so the command never surfaces
                    // an error.
                    if (CrossBleAdapter.Current.Features.HasFlag(AdapterFeatures.OpenSettings))
                    {
                        CrossBleAdapter.Current.OpenSettings();
                    }
                }
                catch (Exception)
                {
                }
            });

            _activateBleDeviceCommand = new DelegateCommand<IBleDevice>(ActivateBleDevice);
            _openBleDeviceMenuCommand = new DelegateCommand<IBleDevice>(OpenBleDeviceMenu);
            _technicianCommand = new DelegateCommand<IBleDevice>(ExecuteTechnicianCommand);
            _sendBleCommand = new DelegateCommand<IBleCommand>(SendCommand);

            _farDevicesCommand = new DelegateCommand(async () =>
            {
                // The relative "../" path replaces this page with FarDevicesPage instead of
                // pushing on top of it.
                await NavigationService.NavigateAsync("../FarDevicesPage", TransitionType.SlideFromTop, null, null, true);
            });

            if (!XfConfig.UseTabbedPage)
            {
                // Only in the non-tabbed layout does the title carry the device count, so only
                // then is the title recomputed on every change to the scanned device list. In
                // tabbed mode it stays fixed at the MoreDevices text set above.
                Scanner.Devices.CollectionChanged += (sender, args) =>
                {
                    Title = ViewModelTitle();
                };
            }
        }

        private string ViewModelTitle()
        {
            // HACK: this provides a work around to dynamic binding. done due time restraints.
            if (!Scanner.Devices.Any())
            {
                // With no devices the title is the plain NearDevices text with no count, and a
                // null translation falls back to an empty string. With three devices the next line
                // gives "NearDevices (3)" in the current language.
                return Translator.NearDevices ?? "";
            }

            var title = $"{Translator.NearDevices} ({Scanner.Devices.Count})";

            return title;
        }

        protected override async void OnExecuteToolsCommand()
        {
            await NavigationService.NavigateAsync("NearDevicesPrefPopup");
        }

        private async void SendCommand(IBleCommand bleCommand)
        {
            try
            {
                // Verbose is forced on for every command sent from this page, whether or not it
                // needs a password.
                bleCommand.Verbose = true;

                // Password-protected commands are not sent here. They are handed to PasswordPopup
                // under the key nameof(IBleCommand), and the send happens from there. Other
                // commands are sent at once, with the result routed to CommandSentCallback.
                if (bleCommand.IsPasswordProtected)
                {
                    await NavigationService.NavigateAsync(nameof(PasswordPopup), new NavigationParameters { { nameof(IBleCommand), bleCommand } });
                }
                else
                {
                    bleCommand.Send((command, result) => CommandSentCallback(command, result, bleCommand, false));
                }
            }
            catch (Exception exception)
            {
                // Exceptions raised while starting the send or navigating are reported with the
                // device's friendly name. This handler itself assumes bleCommand and its BleDevice
                // are non-null.
                await PageDialogService.DisplayAlertAsync($"ERROR: {bleCommand.BleDevice.FriendlyName}", exception.Message, "Close");
            }
        }

        private void ActivateBleDevice(IBleDevice device)
        {
            if (device == null)
                return;

            // The device becomes current with ByUserRequest as the reason. Non-administrators are
            // then moved on through NavigationCommand, while administrators stay on this page.
            ShDevice.Current.Set(device, ShDevice.Reason.ByUserRequest);

            if(Account.Instance.IsAdministrator == false)
            {
                NavigationCommand.Execute();
            }
        }

        private void ExecuteBleCommand(IBleCommand bleCommand)
        {
            SendCommand(bleCommand);
        }

        /// <summary>
        /// A declined dialog returns without sending anything. An accepted one goes through the
        /// plain overload and so through SendCommand, including the password check.
        /// </summary>
        private async void ExecuteBleCommand(IBleCommand bleCommand, string message, string title, string acceptButton = "Yes", string cancelButton = "No")
        {
            var result = await PageDialogService.DisplayAlertAsync(title, message, acceptButton, cancelButton);

            if (!result)
                return;

            ExecuteBleCommand(bleCommand);
        }
    }
}
