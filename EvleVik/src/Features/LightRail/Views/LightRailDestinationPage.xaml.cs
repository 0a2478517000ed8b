namespace EvleVik.Features.LightRail.Views
{
    using System.Reactive.Linq;

    using EvleVik.Features.LightRail.ViewModels;
    using EvleVik.Features.LightRail.ViewModels.Common;

    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailDestinationPage : BaseLightRailPage<LightRailDestinationViewModel>
    {
        /// <summary>
        /// Page for choosing a destination stop; its view model is wired up by Prism's
        /// ViewModelLocator from the XAML.
        /// </summary>
        public LightRailDestinationPage()
        {
            // Builds the compiled XAML tree; must run before any bindings or named elements are
            // used.
            this.InitializeComponent();
        }
    }
}
