using EvleVik.ViewModels;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
namespace EvleVik.Views
{
	public partial class PrivacyPolicyPage : EvleVik.Views.BaseViews.BaseContentPage<PrivacyPolicyViewModel>
    {
        public override VisualElement DummyAccessibilityElement => FirstDummyAccessibilityElement;

        public PrivacyPolicyPage()
		{
			InitializeComponent();
            // The spinner runs from construction until the first Navigated event.
            LoadingIndicator.IsRunning = true;
            LoadingIndicator.IsVisible = true;
        }

        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {

        }

        private async void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Navigated fires for every outcome, so the spinner is hidden before any alert
            // appears.
            LoadingIndicator.IsRunning = false;
            LoadingIndicator.IsVisible = false;
            // Only Failure, Cancel and Timeout open the alert, and a successful load leaves the
            // page as it is.
            if (e.Result != WebNavigationResult.Success && e.Result == WebNavigationResult.Failure
                                                        || e.Result == WebNavigationResult.Cancel
                                                        || e.Result == WebNavigationResult.Timeout)
            {
                // The alert title is the result's enum name, such as "Timeout". It resolves true
                // for TRY AGAIN.
                bool tryAgain = await DisplayAlert($"{e.Result}", "Privacy Policy failed to load", "TRY AGAIN", "CLOSE");

                if (tryAgain)
                {
                    WebView.Reload();
                }
                else
                    ViewModel?.GoBack();
            }
        }
    }
}
