using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace EvleVik.Features.Admin.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptPopup : PopupPage
    {
        /// <summary>
        /// Binding context comes from Prism's ViewModelLocator autowiring declared in the XAML.
        /// </summary>
        public PromptPopup()
        {
            // Must run first; it builds the compiled XAML tree and its bindings.
            InitializeComponent();
        }
    }
}
