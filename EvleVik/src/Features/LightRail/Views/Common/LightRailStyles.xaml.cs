using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailStyles : ResourceDictionary
    {
        public LightRailStyles()
        {
            // Loads the XAML styles; FrameListViewCellStyle must already be resolvable here.
            InitializeComponent();
        }
    }
}
