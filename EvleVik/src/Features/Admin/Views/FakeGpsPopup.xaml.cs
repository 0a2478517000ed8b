using Rg.Plugins.Popup.Pages;

namespace EvleVik.Features.Admin.Views
{
    public partial class FakeGpsPopup : PopupPage
    {
        /// <summary>
        /// Binding context comes from Prism's AutowireViewModel in the XAML, not set here.
        /// </summary>
        public FakeGpsPopup()
        {
            InitializeComponent();
        }
    }
}
