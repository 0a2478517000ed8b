using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailSettingsPopup : PopupPage
    {
        /// <summary>
        /// Code-behind only builds the XAML; the view model is autowired by Prism.
        /// </summary>
        public LightRailSettingsPopup()
        {
            InitializeComponent();
        }
    }
}
