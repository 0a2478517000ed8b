using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Admin.Views {
    public partial class BleLogPopup : PopupPage {
        /// <summary>
        /// The view model is attached by Prism's ViewModelLocator in the XAML, not here.
        /// </summary>
        public BleLogPopup() {
            this.InitializeComponent();
        }
    }
}
