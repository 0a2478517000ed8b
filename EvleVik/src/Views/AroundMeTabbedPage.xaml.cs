using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvleVik.Views.BaseViews;

namespace EvleVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AroundMeTabbedPage : BaseTabbedPage
    {
        /// <summary>
        /// Tab pages, titles and icons are all declared in the paired XAML, not here.
        /// </summary>
        public AroundMeTabbedPage()
        {
            // Builds both tabs from XAML; the compass tab is listed first.
            InitializeComponent();
        }
    }
}
