using EvleVik.Features.Rss.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Rss.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RssPostPage : BaseContentPage<RssPostViewModel>
    {
        /// <summary>
        /// Code-behind holds no logic; title, date, summary and commands all bind to
        /// RssPostViewModel.
        /// </summary>
        public RssPostPage()
        {
            // Builds the compiled XAML tree; bindings resolve only after this call.
            InitializeComponent();
        }
    }
}
