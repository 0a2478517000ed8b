using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailPrefPage : BaseContentPage<LightRailPrefViewModel>
    {
        public LightRailPrefPage()
        {
            // InitializeComponent must run before setting page properties, so values applied by
            // the XAML do not overwrite them.
            InitializeComponent();

            // Uses a left-arrow icon for the navigation button.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
        }
    }
}
