/*
 * List cell whose layout comes from its compiled XAML and whose items are nearby-device DTOs.
 */
using EvleVik.Views.BaseViews;
using SH.Shared.Dto;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.FarDevices.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseViewCell : BaseListViewCell<ShNearbyDeviceDto>
    {
        public BaseViewCell()
        {
            // Builds the XAML-defined controls, which must exist before anything touches them.
            InitializeComponent();
        }
    }
}
