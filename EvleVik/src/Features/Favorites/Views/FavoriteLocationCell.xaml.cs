using System.Windows.Input;
using EvleVik.Features.Favorites.Models;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Favorites.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteLocationCell : BaseListViewCell<FavoriteLocation>
    {
        /// <summary>
        /// Passed as the declaring type so the bindable property is registered against this cell
        /// type.
        /// </summary>
        private static readonly System.Type DeclaringType = typeof(FavoriteLocationCell);

        /// <summary>
        /// Bound from the XAML touch effect by name, so the "PressCommand" string must match the
        /// property name.
        /// </summary>
        public static readonly BindableProperty PressCommandProperty = BindableProperty.Create("PressCommand", typeof(ICommand), DeclaringType, default(ICommand), defaultBindingMode: BindingMode.OneWay);

        public FavoriteLocationCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read-only here; callers supply the command through PressCommandProperty.
        /// </summary>
        public virtual ICommand PressCommand
        {
            get
            {
                return (ICommand)GetValue(PressCommandProperty);
            }
        }
    }
}
