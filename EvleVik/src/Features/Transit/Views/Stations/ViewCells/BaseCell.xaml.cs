/*
 * Code-behind for a list cell bound to GtfsNearbyStopDto items through the generic base list cell.
 */
using EvleVik.Views.BaseViews;
using SH.Shared.Transit;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.Stations.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseCell : BaseListViewCell<GtfsNearbyStopDto>
    {
        public BaseCell()
        {
            // Builds the controls declared in the compiled XAML, so none exist before this call.
            InitializeComponent();
        }
    }
}
