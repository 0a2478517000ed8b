using EvleVik.Views.BaseViews;

namespace EvleVik.Views
{
    public partial class DevicesTabbedPage : BaseTabbedPage
    {
        public DevicesTabbedPage()
        {
            InitializeComponent();

            // NearDevicesPage comes second in XAML, so select it explicitly to open first.
            CurrentPage = NearDevicesPage;
        }
    }
}
