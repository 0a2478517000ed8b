using EvleVik.Helpers;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Settings.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage
    {
        public SettingsPage()
        {
            // These are set after InitializeComponent, so they override any value the XAML gives.
            InitializeComponent();
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            NavigationHelpText = EvleVik.Resources.AppResources.AppMenu_BackToHomePage;
        }
    }
}
