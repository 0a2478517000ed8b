using EvleVik.Helpers;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.NearbyStations
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NearbyStationsPrefPage : BaseContentPage<ViewModels.NearbyStations.NearbyStationsPrefViewModel>
    {
        /// <summary>
        /// Code-behind for the nearby-stations settings page; each picker and the switch bind
        /// directly to shared settings, so changes apply without a save step.
        /// </summary>
        public NearbyStationsPrefPage()
        {
            // Must run before setting navigation properties so the compiled XAML is loaded first.
            InitializeComponent();
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            NavigationHelpText = ViewModels.NearbyStations.NearbyStationsPrefViewModel.MyStrings.Back;
        }
    }
}
