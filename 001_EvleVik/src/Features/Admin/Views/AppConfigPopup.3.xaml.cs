using Prism.Logging;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvleVik.Features.Admin.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Admin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppConfigPopup : PopupPage
    {
        /// <summary>
        /// Popup view; InitializeComponent must run first so XAML-declared controls exist before
        /// any use.
        /// </summary>
        public AppConfigPopup()
        {
            InitializeComponent();
        }
    }
}
