using Prism.Navigation;
using Prism.Services;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;

namespace EvleVik.ViewModels
{
    public class PrivacyPolicyViewModel : AppBaseViewModel
    {
        /// <summary>
        /// A new source object is built on every read of the property.
        /// </summary>
        public virtual WebViewSource PrivacyPolicyUrl => new UrlWebViewSource
        {
            Url = ShService.PrivacyPolicyUrl
        };

        public PrivacyPolicyViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService, AppMenuViewModel.CommandId.PrivacyPolicy)
        {
        }
    }
}
