/*
 * Code-behind for a tabbed page built on BaseTabbedPage, whose constructor just loads its
 * XAML-compiled layout.
 */
using EvleVik.Views.BaseViews;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Transit.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StationsTabbedPage : BaseTabbedPage
    {
        public StationsTabbedPage()
        {
            InitializeComponent();
        }
    }
}
