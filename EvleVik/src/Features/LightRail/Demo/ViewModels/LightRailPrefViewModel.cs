using Prism.Navigation;
using Prism.Services;
using EvleVik.ViewModels.BaseViewModels;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public class LightRailPrefViewModel : ShBaseViewModel
    {
        public LightRailPrefViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = "Jerusalem Light Rail - Options";


        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Settings are saved whenever the options page is left, before the base handling runs.
            Settings.SetToPreferences();
            base.OnNavigatedFrom(parameters);
        }
    }
}
