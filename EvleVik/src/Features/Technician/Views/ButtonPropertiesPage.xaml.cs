using EvleVik.Helpers;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonPropertiesPage
    {
        public ButtonPropertiesPage()
        {
            InitializeComponent();
            // The navigation slot shows a back arrow, and the tools slot shows a trash icon.
            NavigationFAIcon = FontAwesome.FAArrowLeft;
            ToolsFAIcon = FontAwesome.FATrashAlt;
        }
    }
}
