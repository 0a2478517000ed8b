using EvleVik.Helpers;
using EvleVik.ViewModels;
using EvleVik.Views.BaseViews;
using Xamarin.Forms.Xaml;
using static EvleVik.Helpers.Multilingual.Translator;

namespace EvleVik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : BaseContentPage<AccountViewModel>
    {
        /// <summary>
        /// Exposes the view model's localized profile text as a static property, so it can be read
        /// without a page instance or bound view model.
        /// </summary>
        public static string ProfileLabel => AccountViewModel.MyStrings.Profile;

        public override Xamarin.Forms.VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        public AccountPage()
        {
            InitializeComponent();

            // The tool button shows a trash icon with localized delete help text, because this
            // page's tool action is deleting the account.
            ToolsFAIcon = FontAwesome.FATrashAlt;
            ToolsHelpText = AccountViewModel.MyStrings.Delete;
        }
    }
}
