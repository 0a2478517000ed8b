using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace EvleVik.Features.Technician.ViewModels
{
  public class UseGpsViewModel : DeviceBasePopupViewModel
  {
    /// <summary>
    /// With GPS monitoring on, leaving also needs an activation radius above zero. Otherwise, or
    /// with no device, the base rule alone applies.
    /// </summary>
    public override bool CanExecuteNavigationCommand =>
      DeviceDto != null
        ? DeviceDto.DevGpsMonitoring ? base.CanExecuteNavigationCommand && DeviceDto.DevGpsActivationRadius > 0
        : base.CanExecuteNavigationCommand
        : base.CanExecuteNavigationCommand;

    public UseGpsViewModel(INavigationService navigationService, IPageDialogService dialogService) :
      base(navigationService, dialogService)
    {
      Title = "Use GPS Monitoring";
    }
  }
}
