using EvleVik.Features.LightRail.ViewModels;
using EvleVik.Helpers;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;

namespace EvleVik.Features.LightRail.Views
{
    public partial class Sh300Page : BaseContentPage<Sh300ViewModel>
    {
        /// <summary>
        /// Page for the Sh300 view model; content comes from the XAML file, this sets the header
        /// icons and the device detail rows.
        /// </summary>
        public Sh300Page()
        {
            // Must run first so markup-defined content exists before the base page uses its icon
            // properties.
            this.InitializeComponent();
            this.NavigationFAIcon = FontAwesome.FAArrowLeft;
            this.ToolsFAIcon = FontAwesome.FACog;
            DeviceDetailsView.Content = CreateDeviceDetailsView();
        }
    
        /// <summary>
        /// Builds the detail rows in display order, with the device label first.
        /// </summary>
        private View CreateDeviceDetailsView()
        {
            var layout = new StackLayout();

            var deviceLabel = new Label();
            deviceLabel.SetBinding(Label.TextProperty, nameof(Sh300ViewModel.Sh300Parameter), BindingMode.TwoWay);
            layout.Children.Add(deviceLabel);

            AddRow(layout, "Last seen", "LastSeen", BindingMode.OneWay);
            AddRow(layout, "RSSI", "Sh300Parameter.Rssi");
            AddRow(layout, "Protocol version", "AdvertisementData.ProtocolVersion");
            AddRow(layout, "Line", "AdvertisementData.LineId");
            AddRow(layout, "Direction", "AdvertisementData.Direction");
            AddRow(layout, "Car", "AdvertisementData.CarId");
            AddRow(layout, "Accessibility 1", "AdvertisementData.Accessibility1");
            AddRow(layout, "Accessibility 2", "AdvertisementData.Accessibility2");
            AddRow(layout, "Door", "AdvertisementData.DoorId");
            AddRow(layout, "Time to stop", "AdvertisementData.TimeToStop");
            AddRow(layout, "Next stop", "AdvertisementData.NextStopId");
            // If AdvertisementData or Sh300Status is null, these nested paths cannot resolve and
            // the rows stay blank rather than throwing.
            AddRow(layout, "Status code", "AdvertisementData.Sh300Status.StatusCode");
            AddRow(layout, "Connected", "AdvertisementData.Sh300Status.IsConnected");
            AddRow(layout, "Internal requested", "AdvertisementData.Sh300Status.IsInternalRequested");
            AddRow(layout, "External requested", "AdvertisementData.Sh300Status.IsExternalRequested");
            AddRow(layout, "Internal playing", "AdvertisementData.Sh300Status.IsInternalPlaying");
            AddRow(layout, "External playing", "AdvertisementData.Sh300Status.IsExternalPlaying");
            AddRow(layout, "System PA playing", "AdvertisementData.Sh300Status.IsSystemPaPlaying");

            return layout;
        }

        /// <summary>
        /// Adds one horizontal row with a fixed title label and a value label bound to path, which
        /// resolves against the page's binding context at runtime.
        /// </summary>
        private static void AddRow(StackLayout layout, string title, string path, BindingMode mode = BindingMode.Default)
        {
            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(new Label { Text = title });

            var valueLabel = new Label();
            // Paths are strings and are not checked at compile time, so a misspelled or renamed
            // property only leaves the value label empty. Non-string values such as the status
            // flags are shown with their ToString text.
            valueLabel.SetBinding(Label.TextProperty, path, mode);
            row.Children.Add(valueLabel);

            layout.Children.Add(row);
        }
    }
}
