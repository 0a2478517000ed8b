using EvleVik.Features.FarDevices.ViewModels;
using EvleVik.Helpers;

namespace EvleVik.Features.FarDevices.Views
{
    /// <summary>
    /// page with preferences for far devices
    /// </summary>
    public partial class FarDevicesPrefPage
    {
        /// <summary>
        /// page for setting preferences
        /// </summary>
        public FarDevicesPrefPage()
        {
            InitializeComponent();
            // Shows a left arrow with the Back help text, which returns to the previous screen.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            NavigationHelpText = FarDevicesPrefViewModel.MyStrings.Back;
        }
    }
}
