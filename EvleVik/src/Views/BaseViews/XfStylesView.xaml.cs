using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views.BaseViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class XfStylesView : ContentView
    {
        public XfStylesView()
        {
            // Builds the labels from the compiled XAML; without it, nothing shows.
            InitializeComponent();
        }
    }
}
