using EvleVik.Features.LightRail.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailRoutePage : BaseLightRailPage<LightRailRouteViewModel>
    {
        public LightRailRoutePage()
        {
            // Prism's ViewModelLocator autowires the view model from the XAML, so the constructor
            // sets none.
            InitializeComponent();
        }
    }
}
