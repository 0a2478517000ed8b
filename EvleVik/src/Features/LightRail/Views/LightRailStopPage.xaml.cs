using EvleVik.Features.LightRail.ViewModels;
using EvleVik.Features.LightRail.Views.Common;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace EvleVik.Features.LightRail.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailStopPage : BaseLightRailPage<LightRailStopViewModel>
    {
        /// <summary>
        /// Base page is closed over LightRailStopViewModel; the XAML x:TypeArguments must name the
        /// same type or compilation fails.
        /// </summary>
        public LightRailStopPage()
        {
            // Builds the compiled XAML tree, including the x:Name "Me" reference the item template
            // binds commands through.
            this.InitializeComponent();
        }
    }
}
