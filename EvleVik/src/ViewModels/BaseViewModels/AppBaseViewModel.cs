using EvleVik.Features.Settings.Models;
using EvleVik.Helpers;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Models;

namespace EvleVik.ViewModels.BaseViewModels
{
    public class AppBaseViewModel : ShBaseViewModel
    {
        public AppBaseViewModel(INavigationService navigationService, IPageDialogService dialogService,
            AppMenuViewModel.CommandId commandId) : base(navigationService, dialogService)
        {
            // The title comes from the menu entry for the given command id; an id with no menu
            // entry leaves the title null.
            Title = AppMenuViewModel.MenuItem(commandId)?.Label;
        }
    }
}
