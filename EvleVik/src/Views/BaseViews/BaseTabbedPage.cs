using System;
using EvleVik.Controls;
using EvleVik.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace EvleVik.Views.BaseViews
{
    public class BaseTabbedPage : TabbedPage
    {
        public BaseTabbedPage() : base()
        {
            // Tabs sit at the bottom on Android. Safe area applies on iOS.
            NavigationPage.SetHasNavigationBar(this, PageTitleHelper.HasNavigationBar);
            On<iOS>().SetUseSafeArea(true);

            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            // Titles are followed only when a navigation bar is shown, because otherwise the bar
            // that would display the title is hidden.
            if (PageTitleHelper.HasNavigationBar)
            {
                NavigationPage.SetHasBackButton(this, false);
                CurrentPageChanged += OnCurrentPageChanged;
            }
        }

        protected virtual void OnCurrentPageChanged(object sender, EventArgs args)
        {
            // A tab page that does not implement IBaseContentPage leaves the previous title
            // binding in place.
            if (sender is TabbedPage tabbedPage
                && tabbedPage.CurrentPage is IBaseContentPage currentPage)
            {
                // Rebinding on each change replaces the earlier binding, so the title always
                // tracks the current tab's view model.
                this.SetBinding(TitleProperty, new Binding(nameof(Title)) {
                    Source = currentPage.BindingViewModel
                });
            }
        }
    }

    public static class PageTitleHelper
    {
        public static bool HasNavigationBar => true;

        public static string NavigationFAIcon => FontAwesome.FAHome;

        public static string NavigationHelpText => Resources.AppResources.AppMenu_BackToHomePage;
    }
}
