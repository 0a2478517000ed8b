using EvleVik.Features.Transit.ViewModels.NearbyStations;
using EvleVik.Features.Transit.Views.Common;
using EvleVik.Helpers;
using EvleVik.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.NearbyStations
{
    public partial class NearbyStationsPage : TransitBaseContentPage<NearbyStationsViewModel>
    {
        /// <summary>
        /// Returns the first element declared in the XAML layout, so the base page receives the
        /// element that sits at the start of this screen's content.
        /// </summary>
        public override VisualElement DummyAccessibilityElement { get => FirstDummyAccessibilityElement; }

        public NearbyStationsPage()
        {
            InitializeComponent();
            // Toolbar icon and help text are set after InitializeComponent, and the help text is
            // taken from the settings view model's title.
            ToolsFAIcon = FontAwesome.FACog;
            ToolsHelpText = NearbyStationsPrefViewModel.MyStrings.Title;
        }
    }
}
