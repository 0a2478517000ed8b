/*
 * Code-behind for a page that sets its tools icon and help text, and passes a picked nearby-device
 * list item to the view model.
 */
using Prism.Mvvm;
using EvleVik.Controls.ListView;
using EvleVik.Features.FarDevices.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;
using SH.Shared.Dto;
using Xamarin.Forms;

namespace EvleVik.Features.FarDevices.Views
{
    public partial class FarDevicesPage : BaseContentPage<FarDevicesViewModel>
    {
        public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        public FarDevicesPage()
        {
            InitializeComponent();

            ToolsFAIcon = FontAwesome.FACog;
            ToolsHelpText = FarDevicesPrefViewModel.MyStrings.Title;
        }

        private void ListView_OnSelectedItemChanged(object sender, ShSelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ShNearbyDeviceDto deviceDto)
            {
                // Only the wrapped device goes to the command, and nothing runs while ViewModel is
                // null.
                ViewModel?.SelectItemCommand.Execute(deviceDto.Device);
            }

            // Cleared whether or not the item was a device, so picking the same row again counts
            // as a new selection.
            ListView.SelectedItem = null;
        }
    }
}
