using Prism.Mvvm;
using EvleVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppMenuPage
    {
        /// <summary>
        /// Base type and view model come from the XAML root; this part adds none.
        /// </summary>
        public AppMenuPage()
        {
            // Must run first; the row buttons bind by reference to the page's "Me" name.
            InitializeComponent();
        }
    }
}
