using EvleVik.Features.Technician.ViewModels;
using EvleVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BleCalibrationPage
    {
        /// <summary>
        /// Code-behind for the calibration page; the view model is attached by Prism's view-model
        /// locator declared in the XAML.
        /// </summary>
        public BleCalibrationPage()
        {
            InitializeComponent();

            // Set after InitializeComponent so these icon values are applied after the XAML has
            // loaded.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            ToolsFAIcon = FontAwesome.FAInfoCircle;
        }
    }
}
