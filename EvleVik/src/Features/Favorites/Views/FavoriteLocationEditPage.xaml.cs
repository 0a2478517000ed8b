using EvleVik.Controls;
using EvleVik.Features.Favorites.ViewModels;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Favorites.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteLocationEditPage
    {
        public FavoriteLocationEditPage()
        {
            InitializeComponent();
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            if (LocaleService.CurrentCultureInfo.TextInfo.IsRightToLeft)
            {
                // Reversing the column puts the current-location button above the address entry in
                // right-to-left cultures; XAML declares the Row direction for left-to-right.
                EntryFlexLayout.Direction = FlexDirection.ColumnReverse;
            }
        }
    }
}
