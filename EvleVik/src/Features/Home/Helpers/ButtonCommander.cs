using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Navigation;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Devices;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using SH.Shared.Dto;
using Xamarin.Forms;

namespace EvleVik.Features.Home.Helpers
{
    /// <summary>
    /// Runs one button press against either an explicit device or ShDevice.Current, in this order:
    /// audio, phone dialer, then group page, password page or a Bluetooth command.
    /// </summary>
    class ButtonCommander
    {
        private readonly ShBaseViewModel _viewModel;
        private readonly int _button;
        private readonly DeviceParameter _deviceParameter;

        /// <summary>
        /// With no explicit device these read ShDevice.Current on every access, so a change of
        /// current device mid-run changes the target.
        /// </summary>
        private ShDeviceDto DeviceDto => _deviceParameter != null ? _deviceParameter.DeviceDto : ShDevice.Current.DeviceDto;
        private IBleDevice BleDevice => _deviceParameter != null ? _deviceParameter.BleDevice : ShDevice.Current.BleDevice;

        class DeviceParameter
        {
            public virtual ShDeviceDto DeviceDto { get; set; }
            public virtual IBleDevice BleDevice { get; set; }
        }

        private static INavigationService NavigationService => App.ContainerProvider.Resolve<INavigationService>();

        public ButtonCommander(ShBaseViewModel viewModel, int button)
        {
            _viewModel = viewModel;
            _button = button;
        }

        /// <summary>
        /// Pins the press to this device pair instead of whatever ShDevice.Current holds when the
        /// properties are read.
        /// </summary>
        public ButtonCommander(ShBaseViewModel viewModel, int button, ShDeviceDto deviceDto, IBleDevice bleDevice)
            : this(viewModel, button)
        {
            _deviceParameter = new DeviceParameter { DeviceDto = deviceDto, BleDevice = bleDevice };
        }

        public virtual async Task ExecuteCommand()
        {
            // Play Audio before sending in class cluster device
            var audioPlayed = false;
            // A resource that exists but is empty counts as no audio, so audioPlayed stays false.
            var audioResource = DeviceDto?.FindAudioResourceByIndex(_button, XfLanguage.CurrentLangNameEnglish());
            if (audioResource != null && !audioResource.IsEmpty())
            {
                AudioPlayer.Stop();
                _viewModel.PlayAudioResource(audioResource);
                audioPlayed = true;

                // Refresh grace period on any button press
                ShDevice.Current.RefreshGracePeriodOnButtonPressed();
            }

            // Dialing also sets audioPlayed, so a button with only a phone number still counts as
            // handled and is not reported as an empty command.
            var phoneNumber = DeviceDto?.FindPhoneByIndex(_button);
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                try
                {
                    await _viewModel.OpenPhoneDialer(phoneNumber, true);
                    audioPlayed = true;
                    
                    // Refresh grace period on any button press
                    ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                }
                catch (System.Exception)
                {
                    // ignored
                }
            }

            // No ble device
            if (BleDevice == null)
            {
                // Without a Bluetooth link only a cluster master can react, by opening its group
                // page; audio and dialer have already run either way.
                if (DeviceDto?.IsClusterMaster == true)
                {
                    if (DeviceDto.NavigateToClusterPage(_button))
                    {
                        await NavigationService.NavigateAsync("ClusterPage", new NavigationParameters
                        {
                            { "ClusterDtoParameter", DeviceDto }
                        });
                    }
                }

                return;
            }

            // The int index is cast straight to the enum; an out-of-range value is not checked
            // here.
            var button = (ButtonCommand.Button)_button;

            // In case of PelvoNo
            if (BleDevice is PelvoNo pelvoNo)
            {
                // PelvoNo decides for itself whether to skip the command after audio, so the
                // empty-command and password checks below never apply to it.
                new PelvoNoCommander(_viewModel, pelvoNo, button).ExecuteCommand(audioPlayed, false);
                return;
            }

            // In case of any other device
            var command = BleDevice.NewButtonCommand(button);
            // An empty command is only reported when nothing else happened; if audio or the dialer
            // ran, it still goes on.
            if (!audioPlayed && command.IsNullCommand())
            {
                ToastService.LongAlert("Button command is empty");
                _viewModel.LogBleCommand(command, true, "ignored");
                return;
            }

            // The command is not sent here; it goes with the navigation, presumably to be sent
            // once the password is accepted.
            if (BleDevice.IsPasswordProtected(button))
            {
                ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                await NavigationService.NavigateAsync("PasswordPage", new NavigationParameters
                {
                    { "IBleCommand", command }
                });
            }
            else
            {
                // Special Button1 Traffic Light Support
                if (BleDevice is TrafficLight && button == ButtonCommand.Button.Button1)
                {
                    // Only Button1 on a traffic light announces the device identifier before the
                    // command goes out.
                    MessagingCenter.Send((object)this, XfMessages.TrafficLightCommandSent, command.BleDevice.Identifier);
                }

                _viewModel.SendCommandToBle(command, false);
            }
        }
    }
}
