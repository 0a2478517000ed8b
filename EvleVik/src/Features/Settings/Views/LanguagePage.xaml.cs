using EvleVik.Controls.ListView;
using EvleVik.Features.Settings.ViewModels;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Resources;
using EvleVik.Views.BaseViews;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.Settings.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePage : BaseContentPage<SettingsViewModel>
    {
        /// <summary>
        /// Returns the empty element placed first in the layout, exposed to the base page through
        /// this override.
        /// </summary>
        public override Xamarin.Forms.VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        public LanguagePage()
        {
            InitializeComponent();

            NavigationFAIcon = FontAwesome.FAArrowLeft;
            NavigationHelpText = AppResources.LanguagePage_BackToSettings;

            ViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName.Equals(nameof(ViewModel.CurrentLanguage)))
                {
                    // The label's XAML uses x:Static, which is read once at load, so the text must
                    // be re-read here to show the new language.
                    IntroductionLabel.Text = AppResources.LanguagePage_SelectLanguage;
                }
            };
        }

        /// <summary>
        /// Executes the set language command if language has been choosen.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ListView_OnSelectedItemChanged(object sender, ShSelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is XfLanguage language)
            {
                ViewModel?.SetLanguageCommand.Execute(language);
            }

            // Clearing the selection after every change lets the same language be picked again
            // later. It also re-raises this handler with a null item, which the type check above
            // skips.
            ListView.SelectedItem = null;
        }
    }
}
