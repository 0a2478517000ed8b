using Xamarin.Forms.Xaml;

using EvleVik.Features.Technician.ViewModels;
using EvleVik.Helpers;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProximityCalcPage : EvleVik.Views.BaseViews.BaseContentPage<ProximityCalcViewModel>
    {
        public ProximityCalcPage()
        {
            // Builds the compiled XAML; Prism's ViewModelLocator wires the view model from the
            // markup, not from this constructor.
            InitializeComponent();

            NavigationFAIcon = FontAwesome.FAArrowLeft;
            ToolsFAIcon = FontAwesome.FAFloppyO;
        }
    }
}
