// Stand-in for Prism.Common.PageUtilities: Prism's calls into pages and their view models, and the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        /// <summary>The page, its view model, and (for a TabbedPage) its tabs; a NavigationPage adds its
        /// current page, or its whole stack when <paramref name="all"/> is set.</summary>
        static List<object> Targets(object page, bool all = false)
        {
            var targets = new List<object>();
            void Add(object o)
            {
                if (o == null || targets.Any(t => ReferenceEquals(t, o))) return;
                targets.Add(o);
                if (!(o is Page p)) return;
                Add(p.BindingContext);
                if (p is TabbedPage tabs) foreach (var child in tabs.Children) Add(child);
                if (p is NavigationPage nav)
                {
                    if (all) foreach (var child in nav.Navigation.NavigationStack) Add(child);
                    else Add(nav.CurrentPage);
                }
            }
            Add(page);
            return targets;
        }

        public static void OnNavigatedFrom(object page, INavigationParameters parameters)
        {
            foreach (var t in Targets(page)) (t as INavigatedAware)?.OnNavigatedFrom(parameters);
        }

        public static void OnNavigatedTo(object page, INavigationParameters parameters)
        {
            foreach (var t in Targets(page)) (t as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        public static async Task OnInitializedAsync(object page, INavigationParameters parameters)
        {
            foreach (var t in Targets(page))
            {
                (t as IInitialize)?.Initialize(parameters);
                if (t is IInitializeAsync init) await init.InitializeAsync(parameters);
            }
        }

        public static async Task<bool> CanNavigateAsync(object page, INavigationParameters parameters)
        {
            foreach (var t in Targets(page))
            {
                if (t is IConfirmNavigation confirm && !confirm.CanNavigate(parameters)) return false;
                if (t is IConfirmNavigationAsync confirmAsync && !await confirmAsync.CanNavigateAsync(parameters)) return false;
            }
            return true;
        }

        public static void DestroyPage(object page)
        {
            // Targets does not descend into a FlyoutPage, so its flyout and detail pages are never
            // destroyed in this stub, unlike Prism, which destroys them along with the page.
            foreach (var t in Targets(page, true)) (t as IDestructible)?.Destroy();
        }

        internal static void OnAppearing(Page page, bool appearing)
        {
            foreach (var t in new[] { page, page.BindingContext }.Distinct())
                if (t is IPageLifecycleAware aware)
                {
                    if (appearing) aware.OnAppearing();
                    else aware.OnDisappearing();
                }
        }

        internal static void OnApplicationLifecycle(bool sleep)
        {
            var page = GetCurrentPage();
            if (page == null) return;
            foreach (var t in new object[] { Application.Current, page, page.BindingContext }.Distinct())
                if (t is IApplicationLifecycleAware aware)
                {
                    if (sleep) aware.OnSleep();
                    else aware.OnResume();
                }
        }

        /// <summary>IActiveAware: the current tab (page and view model) is active, the others not.</summary>
        internal static void SetActiveTab(TabbedPage tabs)
        {
            foreach (var child in tabs.Children)
                foreach (var t in Targets(child))
                    if (t is IActiveAware aware) aware.IsActive = child == tabs.CurrentPage;
        }

        /// <summary>IActiveAware: a navigation page's current page (page and view model) is active while it is on top.</summary>
        internal static void SetActive(Page page, bool active)
        {
            foreach (var t in new[] { page, page.BindingContext }.Distinct())
                if (t is IActiveAware aware) aware.IsActive = active;
        }

        public static IPopupStack GetPopupStack(IContainerExtension container) =>
            container != null && container.IsRegistered(typeof(IPopupStack)) ? (IPopupStack)container.Resolve(typeof(IPopupStack)) : null;

        public static Page GetCurrentPage() => GetCurrentPage(GetPopupStack(PrismApplicationBase.AppContainer));

        /// <summary>The page on screen: the top popup, else the top modal or main page followed down
        /// through navigation and tabbed pages.</summary>
        public static Page GetCurrentPage(IPopupStack popups)
        {
            if (popups != null && popups.Pages.Count > 0) return popups.Pages[popups.Pages.Count - 1];
            var page = Application.Current?.MainPage;
            if (page == null) return null;
            var modals = page.Navigation.ModalStack;
            if (modals.Count > 0) page = modals[modals.Count - 1];
            while (true)
            {
                if (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
                else if (page is TabbedPage tabs && tabs.CurrentPage != null) page = tabs.CurrentPage;
                else if (page is FlyoutPage flyout && flyout.Detail != null) page = flyout.Detail;
                else return page;
            }
        }

        /// <summary>Runs UI work on the main thread (directly when already there).</summary>
        internal static Task<T> OnMainThread<T>(Func<Task<T>> work)
        {
            bool invoke;
            try { invoke = Device.IsInvokeRequired; }
            catch (InvalidOperationException) { invoke = false; }
            return invoke ? Device.InvokeOnMainThreadAsync(work) : work();
        }
    }
}
