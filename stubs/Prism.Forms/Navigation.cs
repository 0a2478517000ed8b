// Stand-in for Prism.Navigation: navigation contracts, parameters and the page navigation service.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public enum NavigationMode { Back, New, Forward, Refresh }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        object this[string key] { get; }
        T GetValue<T>(string key);
        IEnumerable<T> GetValues<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();
        internal NavigationMode Mode = NavigationMode.New;

        public NavigationParameters() { }

        /// <summary>From a query string ("a=1&amp;b=x", with or without '?').</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                Add(key, i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' ')));
            }
        }

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;
        public int Count => _entries.Count;
        public IEnumerable<string> Keys => _entries.Select(e => e.Key);
        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public T GetValue<T>(string key)
        {
            foreach (var e in _entries)
                if (e.Key == key)
                    return TryConvert(e.Value, out T value) ? value
                        : throw new InvalidCastException($"Navigation parameter '{key}' ({e.Value.GetType()}) is not a {typeof(T)}.");
            return default;
        }

        public IEnumerable<T> GetValues<T>(string key)
        {
            foreach (var e in _entries)
                if (e.Key == key && TryConvert(e.Value, out T value)) yield return value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries)
                if (e.Key == key && TryConvert(e.Value, out value)) return true;
            value = default;
            return false;
        }

        static bool TryConvert<T>(object raw, out T value)
        {
            value = default;
            if (raw == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            if (raw is T t) { value = t; return true; }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum) value = (T)(raw is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, raw));
                else if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    value = (T)Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
                else if (raw is string str && TypeDescriptor.GetConverter(target).CanConvertFrom(typeof(string)))
                    value = (T)TypeDescriptor.GetConverter(target).ConvertFromInvariantString(str);
                else return false;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException || e is NotSupportedException)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => _entries.Count == 0 ? "" :
            "?" + string.Join("&", _entries.Select(e => Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? "")));
    }

    public static class NavigationParametersExtensions
    {
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters) =>
            parameters is NavigationParameters p ? p.Mode : NavigationMode.New;
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IInitialize { void Initialize(INavigationParameters parameters); }

    public interface IInitializeAsync { Task InitializeAsync(INavigationParameters parameters); }

    public interface IConfirmNavigation { bool CanNavigate(INavigationParameters parameters); }

    public interface IConfirmNavigationAsync { Task<bool> CanNavigateAsync(INavigationParameters parameters); }

    public interface IDestructible { void Destroy(); }

    public interface INavigationService
    {
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);
    }

    /// <summary>Where popup pages go; Prism.Plugin.Popups registers one in the container.</summary>
    public interface IPopupStack
    {
        bool IsPopup(Page page);
        IReadOnlyList<Page> Pages { get; }
        Task PushAsync(Page page, bool animated);
        Task RemoveAsync(Page page, bool animated);
    }

    /// <summary>Page names registered for navigation.</summary>
    public static class PageRegistry
    {
        static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        public static void Register(string name, Type pageType) { lock (Pages) Pages[name] = pageType; }

        public static Type Find(string name) { lock (Pages) return Pages.TryGetValue(name, out var t) ? t : null; }
    }

    /// <summary>Prism's navigation for one page (Page set), or for whatever page is current (Page null).</summary>
    public class PageNavigationService : INavigationService
    {
        static readonly HashSet<Page> Busy = new HashSet<Page>();
        readonly IContainerExtension _container;

        public PageNavigationService(IContainerExtension container) => _container = container;

        public Page Page { get; set; }

        IPopupStack Popups => PageUtilities.GetPopupStack(_container);

        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            NavigateAsync(uri.IsAbsoluteUri ? "/" + uri.AbsolutePath.TrimStart('/') + uri.Query : uri.OriginalString, parameters, useModalNavigation, animated);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run($"navigation to {name}", () => Navigate(name, parameters, useModalNavigation, animated));

        public Task<INavigationResult> GoBackAsync(INavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
            Run("going back", () => GoBack(Page, parameters, animated));

        public Task<INavigationResult> GoBackToRootAsync(INavigationParameters parameters = null) =>
            Run("going back to root", () => GoBackToRoot(parameters));

        static Task<INavigationResult> Run(string what, Func<Task<bool>> operation) =>
            PageUtilities.OnMainThread(async () =>
            {
                try { return (INavigationResult)new NavigationResult { Success = await operation() }; }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"prism: {what} failed: {e}");
                    return new NavigationResult { Exception = e };
                }
            });

        static NavigationParameters Parameters(string query, INavigationParameters passed, NavigationMode mode)
        {
            var p = new NavigationParameters(query);
            if (passed != null)
                foreach (var kv in passed) p.Add(kv.Key, kv.Value);
            p.Mode = mode;
            return p;
        }

        async Task<bool> Navigate(string uri, INavigationParameters parameters, bool? modal, bool animated)
        {
            var app = Application.Current ?? throw new InvalidOperationException("There is no Application to navigate in.");
            var popups = Popups;
            var absolute = uri.StartsWith("/") || app.MainPage == null;
            var segments = uri.Split('/').Where(s => s.Length > 0).ToList();
            var pops = absolute ? 0 : segments.TakeWhile(s => s == "..").Count();
            var names = segments.Skip(pops).ToList();
            if (names.Count == 0)
            {
                if (pops == 0) throw new ArgumentException($"Nothing to navigate to in '{uri}'.");
                var ok = true;
                for (var i = 0; i < pops && ok; i++) ok = await GoBack(i == 0 ? Page : null, parameters, animated);
                return ok;
            }
            if (names.Contains("..")) throw new ArgumentException($"'..' may only lead the uri: '{uri}'.");

            if (!absolute && Page != null && !IsShown(Page))
                throw new InvalidOperationException($"{Page.GetType().Name} is no longer shown, so there is nothing to navigate from.");
            var current = PageUtilities.GetCurrentPage(popups);
            var leaving = StackPage(current, popups);
            var origin = absolute ? leaving : StackPage(Page ?? current, popups);
            var queries = names.Select(n => n.IndexOf('?') is var q && q >= 0 ? n.Substring(q) : null).ToList();
            names = names.Select(n => n.Split('?')[0]).ToList();
            var lastParameters = Parameters(queries.Last(), parameters, NavigationMode.New);
            if (leaving != null && !await PageUtilities.CanNavigateAsync(leaving, lastParameters)) return false;

            var removed = new List<Page>();
            for (var anchor = origin; removed.Count < pops && anchor != null; anchor = Below(anchor, popups))
                removed.Add(anchor);
            var oldMain = absolute ? app.MainPage : null;
            var oldPopups = absolute && popups != null ? popups.Pages.ToList() : new List<Page>();
            var oldModals = absolute && app.MainPage != null ? app.MainPage.Navigation.ModalStack.ToList() : new List<Page>();

            Page root = null, target = null;
            var host = absolute ? null : HostOf(removed.Count > 0 ? removed.Last() : origin, popups);
            var later = new List<Page>();
            for (var i = 0; i < names.Count; i++)
            {
                var type = PageRegistry.Find(names[i]) ?? throw new InvalidOperationException($"No page is registered for navigation as '{names[i]}'.");
                var page = (Page)_container.Resolve(type);
                Setup(page);
                await PageUtilities.OnInitializedAsync(page, i == names.Count - 1 ? lastParameters : Parameters(queries[i], parameters, NavigationMode.New));
                target = page;
                var isPopup = popups != null && popups.IsPopup(page);
                if (absolute && root == null)
                {
                    if (isPopup) throw new InvalidOperationException($"A popup ({names[i]}) cannot be the main page.");
                    root = page;
                    host = page as NavigationPage;
                }
                else if (absolute && (isPopup || later.Count > 0 || host == null || page is NavigationPage)) later.Add(page);
                else if (isPopup) await popups.PushAsync(page, animated);
                else if (host != null && (absolute || modal != true) && !(page is NavigationPage)) await host.PushAsync(page, animated && !absolute);
                else
                {
                    await app.MainPage.Navigation.PushModalAsync(page, animated);
                    host = page as NavigationPage;
                }
            }

            if (absolute)
            {
                foreach (var p in oldPopups) await RemovePopup(popups, p, false);
                foreach (var _ in oldModals) await app.MainPage.Navigation.PopModalAsync(false);
                app.MainPage = root;
                foreach (var page in later)
                    if (popups != null && popups.IsPopup(page)) await popups.PushAsync(page, animated);
                    else await app.MainPage.Navigation.PushModalAsync(page, animated);
            }
            foreach (var page in removed) await Remove(page, popups);

            if (leaving != null) PageUtilities.OnNavigatedFrom(leaving, lastParameters);
            PageUtilities.OnNavigatedTo(target, lastParameters);
            foreach (var page in removed.Concat(oldPopups).Concat(oldModals)) PageUtilities.DestroyPage(page);
            if (oldMain != null) PageUtilities.DestroyPage(oldMain);
            return true;
        }

        async Task<bool> GoBack(Page from, INavigationParameters parameters, bool animated)
        {
            var popups = Popups;
            var visible = StackPage(PageUtilities.GetCurrentPage(popups), popups);
            var leaving = StackPage(from, popups) ?? visible;
            if (leaving == null) return false;
            var isPopup = popups != null && popups.Pages.Contains(leaving);
            var stack = (leaving.Parent as NavigationPage)?.Navigation.NavigationStack;
            var inStack = stack != null && stack.Count > 1 && stack[0] != leaving;
            var modals = Application.Current.MainPage.Navigation.ModalStack;
            var isModal = !isPopup && !inStack && modals.Count > 0 && (modals.Last() == leaving || modals.Last() == leaving.Parent);
            if (!isPopup && !inStack && !isModal) return false;
            var p = Parameters(null, parameters, NavigationMode.Back);
            if (!await PageUtilities.CanNavigateAsync(leaving, p)) return false;

            if (isModal) await Application.Current.MainPage.Navigation.PopModalAsync(animated);
            else await Remove(leaving, popups, animated);

            if (leaving == visible)
            {
                PageUtilities.OnNavigatedFrom(leaving, p);
                var to = StackPage(PageUtilities.GetCurrentPage(popups), popups);
                if (to != null) PageUtilities.OnNavigatedTo(to, p);
            }
            PageUtilities.DestroyPage(leaving);
            return true;
        }

        async Task<bool> GoBackToRoot(INavigationParameters parameters)
        {
            var popups = Popups;
            var p = Parameters(null, parameters, NavigationMode.Back);
            var leaving = StackPage(PageUtilities.GetCurrentPage(popups), popups);
            var nav = HostOf(Page ?? leaving, popups);
            if (leaving == null || nav == null) return false;
            var gone = (popups?.Pages.ToList() ?? new List<Page>()).Concat(nav.Navigation.NavigationStack.Skip(1)).ToList();
            if (gone.Count == 0) return true;
            if (!await PageUtilities.CanNavigateAsync(leaving, p)) return false;
            foreach (var popup in popups?.Pages.ToList() ?? new List<Page>()) await RemovePopup(popups, popup, false);
            lock (Busy) Busy.Add(nav);
            try { await nav.PopToRootAsync(); }
            finally { lock (Busy) Busy.Remove(nav); }
            PageUtilities.OnNavigatedFrom(leaving, p);
            PageUtilities.OnNavigatedTo(nav.RootPage, p);
            foreach (var page in gone) PageUtilities.DestroyPage(page);
            return true;
        }

        /// <summary>The page as it stands in a navigation stack, the popup stack or as the main page
        /// (a tab's page -> its TabbedPage).</summary>
        static Page StackPage(Page page, IPopupStack popups)
        {
            if (page == null || popups?.Pages.Contains(page) == true) return page;
            while (page.Parent is Page parent && !(parent is NavigationPage)) page = parent;
            return page;
        }

        static bool IsShown(Element element)
        {
            while (element != null && !(element is Application)) element = element.Parent;
            return element != null;
        }

        /// <summary>The page under this one (popup, navigation stack), or null.</summary>
        static Page Below(Page page, IPopupStack popups)
        {
            if (popups != null && popups.Pages.Contains(page))
            {
                var i = popups.Pages.ToList().IndexOf(page);
                return i > 0 ? popups.Pages[i - 1] : StackPage(PageUtilities.GetCurrentPage(null), null);
            }
            if (page.Parent is NavigationPage nav)
            {
                var stack = nav.Navigation.NavigationStack.ToList();
                var i = stack.IndexOf(page);
                return i > 0 ? stack[i - 1] : null;
            }
            return null;
        }

        /// <summary>The NavigationPage that new pages are pushed on when navigating from this page.</summary>
        static NavigationPage HostOf(Page page, IPopupStack popups)
        {
            if (page != null && popups?.Pages.Contains(page) == true) page = PageUtilities.GetCurrentPage(null);
            for (Element e = page; e != null; e = e.Parent)
                if (e is NavigationPage nav) return nav;
            return null;
        }

        static async Task Remove(Page page, IPopupStack popups, bool animated = false)
        {
            if (popups != null && popups.Pages.Contains(page)) { await RemovePopup(popups, page, animated); return; }
            if (!(page.Parent is NavigationPage nav)) return;
            lock (Busy) Busy.Add(nav);
            try
            {
                if (nav.CurrentPage == page) await nav.PopAsync(animated);
                else nav.Navigation.RemovePage(page);
            }
            finally { lock (Busy) Busy.Remove(nav); }
        }

        static async Task RemovePopup(IPopupStack popups, Page page, bool animated)
        {
            lock (Busy) Busy.Add(page);
            try { await popups.RemoveAsync(page, animated); }
            finally { lock (Busy) Busy.Remove(page); }
        }

        /// <summary>Prism's calls for a page that left without this service (the back key).</summary>
        static void OnSystemBack(Page gone, Page now)
        {
            lock (Busy) if (Busy.Contains(gone) || (now != null && Busy.Contains(now))) return;
            var p = new NavigationParameters { Mode = NavigationMode.Back };
            PageUtilities.OnNavigatedFrom(gone, p);
            if (now != null) PageUtilities.OnNavigatedTo(now, p);
            PageUtilities.DestroyPage(gone);
        }

        /// <summary>Readies a new page: its view model (and its tabs'), lifecycle hooks, tab activity,
        /// and Prism's calls for pages the platform pops itself (back key).</summary>
        internal static void Setup(Page page)
        {
            if (ViewModelLocationProvider.IsRegistered(page.GetType()) || ViewModelLocator.GetAutowireViewModel(page))
                ViewModelLocator.Autowire(page);
            page.Appearing += (s, e) => PageUtilities.OnAppearing(page, true);
            page.Disappearing += (s, e) =>
            {
                PageUtilities.OnAppearing(page, false);
                var popups = PageUtilities.GetPopupStack(PrismApplicationBase.AppContainer);
                if (popups != null && popups.IsPopup(page) && !popups.Pages.Contains(page))
                    OnSystemBack(page, StackPage(PageUtilities.GetCurrentPage(popups), popups));
            };
            if (page is TabbedPage tabs)
            {
                foreach (var child in tabs.Children) Setup(child);
                tabs.CurrentPageChanged += (s, e) => PageUtilities.SetActiveTab(tabs);
                PageUtilities.SetActiveTab(tabs);
            }
            if (page is NavigationPage nav)
            {
                foreach (var child in nav.Navigation.NavigationStack) Setup(child);
                nav.PropertyChanging += (s, e) => { if (e.PropertyName == "CurrentPage" && nav.CurrentPage != null) PageUtilities.SetActive(nav.CurrentPage, false); };
                nav.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentPage" && nav.CurrentPage != null) PageUtilities.SetActive(nav.CurrentPage, true); };
                nav.Popped += (s, e) => OnSystemBack(e.Page, nav.CurrentPage == null ? null : nav);
            }
        }
    }
}
