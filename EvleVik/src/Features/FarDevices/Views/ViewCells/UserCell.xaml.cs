/*
 * Code-behind for a list cell whose layout and bindings come entirely from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.FarDevices.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserCell : BaseViewCell
    {
        public UserCell()
        {
            InitializeComponent();
        }
    }
}
