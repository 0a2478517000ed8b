using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedPropertiesPopup : PopupPage
    {
        public AdvancedPropertiesPopup()
        {
            // No BindingContext is set here; the compiled bindings expect an
            // AdvancedPropertiesViewModel assigned from outside.
            InitializeComponent();
        }
    }
}
