using EvleVik.BLE.Devices;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels;
using EvleVik.Views.BaseViews;
using System.Linq;
using Xamarin.Forms;

namespace EvleVik.Features.Home.Views
{
    public partial class HomePage : BaseContentPage<ViewModels.HomeViewModel>
    {
        public static readonly BindableProperty NearDevicesAccessibilityNameProperty =
            BindableProperty.Create(
                nameof(NearDevicesAccessibilityName),
                typeof(string),
                typeof(HomePage));

        public static string CompassButtonText => DeviceMenuViewModel.MenuItem(DeviceMenuViewModel.CommandId.Compass).Label;

        public virtual string NearDevicesAccessibilityName
        {
            get => (string)GetValue(NearDevicesAccessibilityNameProperty);
            protected set => SetValue(NearDevicesAccessibilityNameProperty, value);
        }

        public HomePage()
        {
            InitializeComponent();

            NavigationFAIcon = FontAwesome.FABars;

            NavigationHelpText = AppResources.AppMenu_ShortcutToSettings;

            SetToolsFAIcon();

            DevicesCollectionChanged();
        }

        private void SetToolsFAIcon()
        {
            if (ViewModel == null)
            {
                return;
            }

            if (ViewModel.IsToolsCommandOpenAdminToolsMenu)
            {
                ToolsFAIcon = FontAwesome.FATools;

                ToolsHelpText = ViewModels.HomeViewModel.MyStrings.AdminTools;
            }
            else
            {
                ToolsFAIcon = FontAwesome.FAMapMarkerAlt;

                ToolsHelpText = ViewModels.HomeViewModel.MyStrings.MyLocation;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Evaluated again on appearing, because the view model may still be null when the
            // constructor runs.
            SetToolsFAIcon();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (ViewModel == null)
            {
                return;
            }

            // Refreshes the label and accessibility name on every change to the scanner's device
            // list, and to the current device that the count leaves out.
            ViewModel.Scanner.Devices.CollectionChanged += (sender, args) => DevicesCollectionChanged();
            ShDevice.Current.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(ShDevice.IsNull) || args.PropertyName == nameof(ShDevice.DeviceDto))
                    Device.BeginInvokeOnMainThread(DevicesCollectionChanged);
            };
        }

        private void DevicesCollectionChanged()
        {
            try
            {
                // Counts scanned devices except the currently selected one, unless that one is
                // virtual. For example, 3 scanned devices with a real current device gives 2.
                var nearDevices = ViewModel.Scanner.Devices.Count -
                    (!ShDevice.Current.IsNull && !(ShDevice.Current.DeviceDto?.IsVirtualDevice ?? false) ? 1 : 0);

                // A count of zero or less shows the bare label with no number in brackets.
                NearDevicesButton.Text = $"{Translator.MoreDevices}" +
                    $"{(nearDevices <= 0 ? "" : $" ({nearDevices})")}";

                // This checks the raw device list, so a lone current device still counts as
                // available here.
                NearDevicesAccessibilityName = ViewModel.Scanner.Devices.Any()
                    ? NearDevicesButton.Text : Translator.NoDevicesAvailable;
            }
            catch
            {
                NearDevicesButton.Text = $"{Translator.MoreDevices} (*)";
            }
        }
    }
}
