using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Linq.Expressions;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Commands.CallHear;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Utils;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;

namespace EvleVik.ViewModels
{
    /// <summary>
    /// Collects a device password, and a new one when changing it, then sends the BLE command
    /// passed in at navigation.
    /// </summary>
    public class PasswordViewModel : DeviceBaseViewModel
    {
        private IBleCommand _bleCommand;
        private string _password;
        private bool _autoConnect;
        private bool _canExecuteAcceptCommand;
        private bool _isChangingPassword;
        private string _newPassword;

        public virtual string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _password, value);
            }
        }

        public virtual bool AutoConnect
        {
            get => _autoConnect;
            set
            {
                if (_autoConnect == value) return;
                SetProperty(ref _autoConnect, value);
            }
        }

        public virtual bool IsChangingPassword
        {
            get => _isChangingPassword;
            set
            {
                if (_isChangingPassword == value) return;
                SetProperty(ref _isChangingPassword, value);
            }
        }

        public virtual string NewPassword
        {
            get => _newPassword;
            set
            {
                if (string.Equals(_newPassword, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _newPassword, value);
            }
        }



        public virtual bool CanExecuteAcceptCommand
        {
            get => _canExecuteAcceptCommand;
            set
            {
                if (_canExecuteAcceptCommand == value) return;
                SetProperty(ref _canExecuteAcceptCommand, value);
            }
        }

        public virtual DelegateCommand AcceptCommand => _acceptCommand;
        public virtual DelegateCommand DeclineCommand => _declineCommand;

        readonly DelegateCommand _acceptCommand;
        readonly DelegateCommand _declineCommand;

        public PasswordViewModel(
            INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService, DeviceMenuViewModel.CommandId.None)
        {
            // Starts enabled; it is disabled on each accept, and nothing shown here enables it
            // again, so the page accepts at most once.
            _canExecuteAcceptCommand = true;

            _acceptCommand = new DelegateCommand(ExecuteAcceptCommand)
                .ObservesCanExecute(() => CanExecuteAcceptCommand);

            _declineCommand = new DelegateCommand(() => NavigationService.GoBackAsync());
        }

        private void ExecuteAcceptCommand()
        {
            CanExecuteAcceptCommand = false;

            try
            {
                // Only CallHear devices support passwords; any other device, or a missing command,
                // shows the unsupported message as a toast.
                if (!(_bleCommand?.BleDevice is CallHear device))
                {
                    throw new Exception(Messages.PasswordFeatureIsNotSupportedMsg);
                }

                // The typed password is set on the device before sending, so the command goes out
                // with the password entered on this page.
                device.Password = Password;
                if (_bleCommand is ChangePassword changePasswordCommand)
                {
                    changePasswordCommand.NewPassword = NewPassword;
                }

                ShDevice.Current.RefreshGracePeriodOnButtonPressed();
                SendCommandToBle(_bleCommand, false);
            }
            catch(Exception e)
            {
                ToastService.LongAlert(e.Message, false);
            }
        }

        /// <summary>
        /// On success the stored password follows what the device now expects: the new password,
        /// the default PIN after a reset, or otherwise the one sent. On failure nothing is saved,
        /// but the page still closes.
        /// </summary>
        protected override void CommandSentCallback(BleCommand command, bool result,
            IBleCommand theBleCommand, bool autoPlay)
        {
            base.CommandSentCallback(command, result, theBleCommand, autoPlay);

            if (command is CallHearCommand callHearCommand)
            {
                if (result)
                {
                    var device = callHearCommand.CallHear;
                    if (callHearCommand is ChangePassword changePassword)
                    {
                        device.Password = changePassword.NewPassword;
                    }
                    else if (callHearCommand is ResetPasswords)
                    {
                        device.Password = CallHear.DefaultPin;
                    }
                    else
                    {
                        device.Password = callHearCommand.Password;
                    }
                    device.AutoConnect = AutoConnect;

                    // The password and auto-connect choice are saved by device identifier, so
                    // later connections can reuse them.
                    new PasswordManager().Set(device.Identifier, device.Password, AutoConnect);
                }

                // The callback may not run on the UI thread, so navigation is marshalled to the
                // main thread.
                Device.BeginInvokeOnMainThread(() => NavigationService.GoBackAsync());
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            _bleCommand = parameters.GetValue<IBleCommand>("IBleCommand");
            if (_bleCommand != null)
            {
                if (_bleCommand.BleDevice is CallHear device)
                {
                    Password = device.Password;
                    AutoConnect = device.AutoConnect;
                }
            }

            // Set even when no command was passed, so the new-password field stays hidden in that
            // case.
            IsChangingPassword = _bleCommand is ChangePassword;
        }
    }
}
