using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Resources.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ButtonStyles : ResourceDictionary
    {
        public ButtonStyles()
        {
            // Loads the XAML styles; their static keys come from merged Fonts and Colors.
            InitializeComponent();
        }
    }
}
