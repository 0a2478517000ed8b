using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EvleVik.Services;
using EvleVik.ViewModels.BaseViewModels;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

// ReSharper disable ExplicitCallerInfoArgument

namespace EvleVik.Features.Technician.ViewModels
{
    /// <summary>
    /// Edits the device's advanced settings; caching is held in DevCaching while the screen is open
    /// and written back to DeviceDto only on leaving.
    /// </summary>
    public class AdvancedPropertiesViewModel : DeviceBasePopupViewModel
    {
        public AdvancedPropertiesViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = "Advanced Settings";            
            // The three clear commands are disabled while IsNotBusy is false, and
            // ObservesCanExecute re-evaluates them whenever it changes.
            ClearBleCalibrationCommand = new DelegateCommand(() =>
            {
                DeviceDto.DevBleCalibration = null;                
            }).ObservesCanExecute(() => IsNotBusy);
            ClearBleIgnoredCommand = new DelegateCommand(() =>
            {
                DeviceDto.DevBleIgnored = null;
            }).ObservesCanExecute(() => IsNotBusy);
            ClearCachingCommand = new DelegateCommand(() =>
            {
                 // Sets zero rather than null, so the cleared value and the value written back on
                 // leaving are the same.
                 DevCaching = 0;
            }).ObservesCanExecute(() => IsNotBusy);
        }

        private int? _devCaching;

        public virtual int? DevCaching
        {
            get => _devCaching;
            set => SetProperty(ref _devCaching, value);
        }

        /// <summary>
        /// Copies the device's caching into the bindable property only when a device was passed;
        /// otherwise DevCaching keeps its current value.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (DeviceDto != null)
                DevCaching = DeviceDto.DevCaching;
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // A null DevCaching is stored as 0 by GetValueOrDefault. The write happens before
            // base.OnNavigatedFrom runs.
            if (DeviceDto != null)
                DeviceDto.DevCaching = DevCaching.GetValueOrDefault();
            base.OnNavigatedFrom(parameters);
        }

        public virtual DelegateCommand ClearBleCalibrationCommand { get; }

        public virtual DelegateCommand ClearBleIgnoredCommand { get; }

        public virtual DelegateCommand ClearCachingCommand { get; }
    }
}
