using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Features.LightRail.Demo.Views.Common;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationPage : LightRailBasePage<StationViewModel>
    {
        /// <summary>
        /// Builds the XAML tree; the view model comes from Prism autowiring, replacing the
        /// design-time BindingContext.
        /// </summary>
        public StationPage() => InitializeComponent();
    }
}
