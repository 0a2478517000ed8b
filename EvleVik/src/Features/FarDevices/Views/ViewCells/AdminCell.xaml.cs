/*
 * Code-behind for a XAML-defined cell that derives from BaseViewCell, with XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.FarDevices.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminCell : BaseViewCell
    {
        public AdminCell()
        {
            // Builds the cell's controls from the paired XAML; without this call the cell stays
            // empty.
            InitializeComponent();
        }
    }
}
