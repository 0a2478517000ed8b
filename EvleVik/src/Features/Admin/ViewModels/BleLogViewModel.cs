using Prism.Navigation;
using EvleVik.ViewModels.BaseViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Prism.Commands;
using EvleVik.BLE.Logger;
using EvleVik.Helpers;
using EvleVik.ViewModels;
using System.Collections.ObjectModel;
using Prism.Services;

namespace EvleVik.Features.Admin.ViewModels
{
    /// <summary>
    /// Shows the shared BLE log collection, so clearing it here empties the log for every other
    /// view that binds to it.
    /// </summary>
    public class BleLogViewModel : ShBaseViewModel
    {
        #region fields

        /// <summary>
        /// Holds a reference to the logger's collection, not a snapshot; new entries appear in the
        /// list as they are logged.
        /// </summary>
        private readonly ObservableCollection<BleLogItem> _logItems = Logger.LogItems;
        private readonly DelegateCommand _acceptCommand;
        private readonly DelegateCommand _clearLogCommand;
        private readonly DelegateCommand _emailLogCommand;

        #endregion

        #region constructor

        public BleLogViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _acceptCommand = new DelegateCommand(() => { NavigationService.GoBackAsync(); });
            _clearLogCommand = new DelegateCommand(ExecuteClearLogCommand);
            _emailLogCommand = new DelegateCommand(ExecuteEmailLogCommand);
        }

        #endregion

        #region properties

        public virtual ObservableCollection<BleLogItem> LogItems => _logItems;
        public virtual DelegateCommand AcceptCommand => _acceptCommand;
        public virtual DelegateCommand ClearLogCommand => _clearLogCommand;
        public virtual DelegateCommand EmailLogCommand => _emailLogCommand;

        #endregion

        #region methods

        private static void ExecuteClearLogCommand()
        {
            try
            {
                // Failures while clearing are swallowed so the command never surfaces an error to
                // the user.
                Logger.LogItems.Clear();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Async void, so every exception must be caught here; otherwise it would escape the
        /// command unobserved.
        /// </summary>
        private static async void ExecuteEmailLogCommand()
        {
            try
            {
                var recipients = new List<string> { "logs@support.example" };
                var email = new EmailMessage
                {
                    Subject = $"EvleVik Log - {DateTime.Now}",
                    To = recipients,
                    Body = InformationViewModel.SupportEmailBody(4)
                };

                // Attaches the log file from disk, not the in-memory list, so entries removed with
                // Clear may still be in the attachment.
                var localFilePath = BleLogger.LocalFilePath;
                email.Attachments.Add(new EmailAttachment(localFilePath));
                // Opens the device mail composer; the user still has to send the message.
                await Email.ComposeAsync(email);
            }
            catch(FeatureNotSupportedException)
            {
                // Email is not supported on this device
                ToastService.LongAlert("Email is not supported on this device");
            }
            catch(Exception ex)
            {
                // Some other exception occurred
                ToastService.LongAlert("Email error: " + ex.Message);
            }
        }

        #endregion
    }
}
