using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Technician.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicianStyles : ResourceDictionary
    {
        public TechnicianStyles()
        {
            // Loads the styles; their BasedOn and font keys must already resolve here.
            InitializeComponent();
        }
    }
}
