using EvleVik.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceMenuPage : BaseContentPage<DeviceMenuViewModel>
    {
        /// <summary>
        /// Returns the dummy element placed first in the layout.
        /// </summary>
        public override VisualElement DummyAccessibilityElement
        {
            get => FirstDummyAccessibilityElement;
        }

        public DeviceMenuPage()
        {
            InitializeComponent();
            
            // Overrides the XAML Transparent background so the overlay shown while IsBusy dims the
            // page to 50% black instead of staying invisible.
            TransparentBoxView.BackgroundColor = new Color(0, 0, 0, 0.5);
        }
    }
}
