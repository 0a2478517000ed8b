/*
 * Backs the near-devices options page. It exposes the technician settings singleton for binding, a
 * command that switches the BLE scanner between scanning and stopped, and a close command that
 * navigates back. Leaving the page, by any route, calls SetToPreferences on those settings.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE;
using EvleVik.Features.Settings.Models;
using EvleVik.ViewModels.BaseViewModels;

namespace EvleVik.Features.NearDevices.ViewModels
{
    public class NearDevicesPrefViewModel : ShBaseViewModel
    {
        private readonly DelegateCommand _toggleScannerStatusCommand;
        private readonly DelegateCommand _confirmCommand;

        /// <summary>
        /// Every read returns the same shared instance, so bindings on this page edit the settings
        /// object used elsewhere.
        /// </summary>
        public virtual SettingsForTechnician SettingsForTechnician => SettingsForTechnician.Instance;

        public virtual DelegateCommand ToggleScannerStatusCommand => _toggleScannerStatusCommand;
        public virtual DelegateCommand CloseCommand => _confirmCommand;

        public NearDevicesPrefViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            Title = "Options";

            _toggleScannerStatusCommand = new DelegateCommand(ToggleScannerStatus);

            // GoBackAsync is not awaited, so the command returns as soon as navigation starts.
            _confirmCommand = new DelegateCommand(() => { NavigationService.GoBackAsync(); });
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Runs after the base handler on every navigation away, not only through CloseCommand.
            SettingsForTechnician.SetToPreferences();
        }

        /// <summary>
        /// Scanning is stopped and Stopped is started; Paused or any other status throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private async void ToggleScannerStatus()
        {
            switch (Scanner.ScannerStatus)
            {
                case ScannerStatus.Scanning:
                    Scanner.StopScanning();
                    break;
                case ScannerStatus.Stopped:
                    await Scanner.StartScanning();
                    break;
                case ScannerStatus.Paused:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
