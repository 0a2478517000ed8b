using Prism.Navigation;
using Prism.Services;
using EvleVik.Helpers.NuGet;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using System.ComponentModel;

namespace EvleVik.Features.Technician.ViewModels
{
    public class DeviceBasePopupViewModel : ShBaseViewModel, IIAutoInitialize
    {
        #region Properties

        private ShDeviceDto _deviceDto = new ShDeviceDto();
        public virtual ShDeviceDto DeviceDto
        {
            get => _deviceDto;
            set
            {
                // Skips SetProperty when the value is equal, so no change notification is raised.
                if (Equals(_deviceDto, value))
                    return;
                SetProperty(ref _deviceDto, value);

            }
        }
        #endregion Properties

        #region Constructor

        public DeviceBasePopupViewModel(
            INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        { }
        #endregion Constructor

        #region BaseMethods

        public override void AutoInitialize(INavigationParameters parameters)
        {

            base.AutoInitialize(parameters);
            // Fills DeviceDto from the navigation parameters. The null check below is needed
            // because the parameters may leave it null, replacing the default instance.
            AutoInitialize<ShDeviceDto>(parameters, nameof(DeviceDto));
            if (DeviceDto != null)
            {
                // Any change to a device detail makes the screen re-query
                // CanExecuteNavigationCommand. The handler is attached only here, so a DeviceDto
                // assigned later through the setter gets no such subscription.
                DeviceDto.PropertyChanged += (object sender, PropertyChangedEventArgs args) =>
                {
                    RaisePropertyChanged(nameof(CanExecuteNavigationCommand));
                };
            }
        }
        #endregion BaseMethods
    }
}
