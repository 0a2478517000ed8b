using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Helpers;
using Xamarin.Forms;

namespace EvleVik.Features.LightRail.Demo.Views
{
    public partial class LightRailMenuPage
    {
        public LightRailMenuPage()
        {
            InitializeComponent();
            // Sets the page's tools icon to the cog glyph; runs after InitializeComponent.
            ToolsFAIcon = FontAwesome.FACog;
        }
    }
}
