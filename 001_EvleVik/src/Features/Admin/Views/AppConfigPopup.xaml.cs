using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Admin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppConfigPopup : PopupPage
    {
        /// <summary>
        /// Layout comes from the paired XAML file, compiled at build time.
        /// </summary>
        public AppConfigPopup()
        {
            // Must run first; named elements from the XAML are null before it.
            InitializeComponent();
        }
    }
}
