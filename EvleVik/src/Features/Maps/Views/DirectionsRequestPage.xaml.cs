using EvleVik.Controls.ListView;
using EvleVik.Features.Favorites.Models;
using EvleVik.Features.Maps.ViewModels;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Resources;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Maps.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DirectionsRequestPage: BaseContentPage<DirectionsRequestViewModel>
{
    public DirectionsRequestPage()
    {
        InitializeComponent();
        NavigationFAIcon = FontAwesome.FAArrowLeft;
        NavigationHelpText = AppResources.Maps_GetDirections;
        if (LocaleService.CurrentCultureInfo.TextInfo.IsRightToLeft)
        {
            // Reverses each entry row's flex order so the location button sits on the leading side
            // in right-to-left languages.
            EntryFlexLayout1.Direction = EntryFlexLayout2.Direction = FlexDirection.RowReverse;
        }
    }

    private void ListView_OnSelectedItemChanged(object sender, ShSelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is FavoriteLocation fav)
        {
            ViewModel.SelectItemCommand.Execute(fav);
        }
        // Clearing the selection lets the same favourite be picked again. Without it, re-tapping
        // an already selected row raises no change. The clear itself re-enters this handler with a
        // null item, which the type check ignores.
        ListView.SelectedItem = null;
    }
}
