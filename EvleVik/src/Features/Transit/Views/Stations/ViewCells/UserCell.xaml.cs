/*
 * Code-behind for a XAML cell whose markup is compiled ahead of time.
 */
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views.Stations.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserCell : BaseCell
    {
        public UserCell()
        {
            // Builds the controls declared in the cell's XAML.
            InitializeComponent();
        }

    }
}
