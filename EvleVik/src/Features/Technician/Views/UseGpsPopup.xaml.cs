using Prism.Mvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvleVik.Features.Technician.ViewModels;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.Views
{
    public partial class UseGpsPopup : PopupPage
    {
        /// <summary>
        /// Binding context is set by Prism's AutowireViewModel in the XAML, not here.
        /// </summary>
        public UseGpsPopup()
        {
            // Must run first; it builds the XAML tree and applies its bindings.
            InitializeComponent();
        }
    }
}
