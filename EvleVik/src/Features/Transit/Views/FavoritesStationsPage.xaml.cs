using EvleVik.Features.Transit.ViewModels;
using EvleVik.Features.Transit.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views
{
    public partial class FavoritesStationsPage : TransitBaseContentPage<FavoritesStationsViewModel>
    {
        public FavoritesStationsPage()
        {
            // Builds the XAML tree, where Prism autowiring attaches the view model that the
            // bindings use.
            InitializeComponent();
        }
    }
}
