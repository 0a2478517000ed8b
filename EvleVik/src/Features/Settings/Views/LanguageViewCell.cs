using EvleVik.Helpers.Multilingual;
using EvleVik.Views.BaseViews;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Settings.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguageViewCell : BaseListViewCell<XfLanguage>
    {
        /// <summary>
        /// Layout, RTL alignment and current-language marking are all declared in the paired XAML.
        /// </summary>
        public LanguageViewCell()
        {
            // Must run first; it builds the XAML tree whose bindings read the XfLanguage row.
            InitializeComponent();
        }
    }
}
