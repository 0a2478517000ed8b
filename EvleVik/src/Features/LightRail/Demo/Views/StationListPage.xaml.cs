using Prism.DryIoc;
using Prism.Ioc;
using EvleVik.Features.LightRail.Demo.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationListPage : LightRailBasePage<ViewModels.StationListViewModel>
    {
        /// <summary>
        /// Markup sets AutowireViewModel, so Prism replaces the design-time BindingContext with the
        /// resolved StationListViewModel.
        /// </summary>
        public StationListPage()
        {
            // Builds the XAML tree, including merged LightRailStyles that SMALL_FONT_SIZE needs.
            InitializeComponent();
        }
    }
}
