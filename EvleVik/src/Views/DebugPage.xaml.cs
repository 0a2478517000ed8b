using EvleVik.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.CommunityToolkit.UI.Views;

namespace EvleVik.Views
{
    public partial class DebugPage : BaseContentPage<DebugPageViewModel>
    {
        /// <summary>
        /// Generic base ties this page to DebugPageViewModel, matching x:TypeArguments in the XAML.
        /// </summary>
        public DebugPage()
        {
            // Must run first; it builds the XAML tree and applies its bindings.
            InitializeComponent();
        }
    }
}
