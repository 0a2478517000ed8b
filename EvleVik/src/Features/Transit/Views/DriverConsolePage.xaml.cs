using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Prism.Events;
using Prism.Navigation;

using EvleVik.Features.Transit.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;


namespace EvleVik.Features.Transit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverConsolePage : BaseContentPage<DriverConsoleViewModel>
    {
        public DriverConsolePage()
        {
            InitializeComponent();

            NavigationFAIcon = FontAwesome.FAArrowLeft;
            // The back label text is taken from NextArrivalsViewModel's strings.
            NavigationHelpText = NextArrivalsViewModel.MyStrings.Back;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // ToolbarItems are appended, never cleared, so each binding-context change while
            // IsAlonBodeg is true adds another set of three menu actions. Items are added only
            // when the view model is non-null and the flag is true.
            if (ViewModel?.IsAlonBodeg == true)
            {
                // Secondary order places these in the overflow menu rather than the toolbar strip.
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Bus Booking",
                    Order = ToolbarItemOrder.Secondary,
                    Command = ViewModel.BusBookingCommand
                });

                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Cancel Booking",
                    Order = ToolbarItemOrder.Secondary,
                    Command = ViewModel.CancelBookingCommand
                });

                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Getting Off The Bus",
                    Order = ToolbarItemOrder.Secondary,
                    Command = ViewModel.GettingOffTheBusCommand
                });
            }
        }
    }
}
