using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public class LightRailMenuViewModel : LightRailBaseViewModel
    {
        public virtual DelegateCommand AtStationCommand { get; }
        public virtual DelegateCommand InTrainCommand { get; }
        public virtual DelegateCommand StationListCommand { get; }

        public LightRailMenuViewModel(INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            AtStationCommand = new DelegateCommand(async () => { await NavigationService.NavigateAsync("StationPage"); });
            InTrainCommand = new DelegateCommand(async () => { await NavigationService.NavigateAsync("TrainPage"); });
            StationListCommand = new DelegateCommand(async () => { await NavigationService.NavigateAsync("StationListPage"); });
        }

        /// <summary>
        /// Replaces the debug action sheet with navigation to the options page.
        /// </summary>
        protected override async void OnExecuteToolsCommand()
        {
            await NavigationService.NavigateAsync("LightRailPrefPage");
		}
	}
}
