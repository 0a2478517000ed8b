// Stand-in for the phone's display and touch (part of Xamarin.Forms.Platform.Android): the screen as numbered text, and the user's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class TextScreen
    {
        public static TextScreen Current { get; } = new TextScreen();

        /// <summary>After a command the screen waits until the UI thread has been quiet this long (at most SettleMaxMs).</summary>
        public static int SettleQuietMs { get; set; } = 150;
        public static int SettleMaxMs { get; set; } = 2000;

        static HttpClient _http;
        /// <summary>The phone's web client (web views, image streams); it goes through HttpClient's default proxy.</summary>
        public static HttpClient Http => _http ?? (_http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) });

        public FormsAppCompatActivity Activity { get; private set; }

        /// <summary>A newly loaded app owns the screen: nothing of a previous one stays on it.</summary>
        internal void Show(FormsAppCompatActivity activity)
        {
            Activity = activity;
            _dialogs.Clear();
            _shown.Clear();
            _targets.Clear();
            _rendered = false;
        }
        public bool Closed => Activity?.IsFinishing == true;

        public const string Help = "commands: tap N, longpress N, type N text, toggle N, pick N item, select N, swipe N left|right|up|down, " +
                                   "tool N, tab N, answer text, back, wait S, open URI (an app link), screen, quit";

        sealed class Dialog
        {
            public string Kind, Title, Message, Extra;
            public string[] Answers;
            public Func<string, Action> Answer; // the completion for an answer, or null when it doesn't fit
            public Action Dismiss;
        }

        sealed class Target
        {
            public Element Element;
            public string Kind;
            public ListView List;
            public int Group, Index;
            public Cell Cell;
            public SelectableItemsView Items;
            public object Item;
            public Element Row;
        }

        sealed class EffectCommand { public BindableProperty Command, Parameter; public bool LongPress; }

        sealed class WebState { public string Key, Text; public bool Hooked; }

        readonly List<Dialog> _dialogs = new List<Dialog>();
        readonly List<Target> _targets = new List<Target>();
        readonly List<ToolbarItem> _tools = new List<ToolbarItem>();
        readonly List<EffectCommand> _effects = new List<EffectCommand>();
        readonly HashSet<Assembly> _scanned = new HashSet<Assembly>();
        readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        readonly ConditionalWeakTable<WebView, WebState> _webs = new ConditionalWeakTable<WebView, WebState>();
        List<Page> _shown = new List<Page>();
        MultiPage<Page> _tabs;
        bool _attached, _rendered;
        int _loading;
        int _assemblyCount;
        StringBuilder _out;

        internal void Attach()
        {
            if (_attached) return;
            _attached = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) =>
                ShowDialog(a.Title, a.Message, a.Accept, a.Cancel, a.SetResult));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) =>
            {
                var answers = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray();
                Add(new Dialog
                {
                    Kind = "choose", Title = a.Title, Answers = answers, Dismiss = () => a.SetResult(null),
                    Answer = text =>
                    {
                        var match = answers.FirstOrDefault(b => Same(b, text));
                        if (match == null && int.TryParse(text, out var n) && n >= 1 && n <= answers.Length) match = answers[n - 1];
                        return match == null ? (Action)null : () => a.SetResult(match);
                    }
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (p, a) => Add(new Dialog
            {
                Kind = "prompt", Title = a.Title, Message = a.Message, Dismiss = () => a.SetResult(null),
                Extra = $"text: \"{a.InitialValue}\"" + (string.IsNullOrEmpty(a.Placeholder) ? "" : $" (hint: {a.Placeholder})"),
                Answers = new[] { "<text> = " + (a.Accept ?? "OK"), a.Cancel ?? "Cancel" },
                Answer = text => Same(a.Cancel ?? "Cancel", text) ? () => a.SetResult(null) : (Action)(() =>
                {
                    var value = string.IsNullOrEmpty(text) ? a.InitialValue ?? "" : text;
                    a.SetResult(a.MaxLength >= 0 && value.Length > a.MaxLength ? value.Substring(0, a.MaxLength) : value);
                })
            }));
            UiLoop.AfterWork += Sync;
        }

        /// <summary>A two-button dialog on top of everything (Forms alerts, system dialogs); result(true) for accept.</summary>
        public void ShowDialog(string title, string message, string accept, string cancel, Action<bool> result) => Add(new Dialog
        {
            Kind = "alert", Title = title, Message = message, Dismiss = () => result(false),
            Answers = new[] { accept, cancel }.Where(b => b != null).ToArray(),
            Answer = text => Same(accept, text) ? () => result(true) : Same(cancel, text) ? () => result(false) : (Action)null
        });

        void Add(Dialog dialog)
        {
            if (UiLoop.IsOnLoop) _dialogs.Add(dialog);
            else UiLoop.Post(() => _dialogs.Add(dialog));
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);

        #region Pages on screen
        /// <summary>The pages shown, outermost first: the top modal page (else the main page) and its current pages.</summary>
        List<Page> Chain()
        {
            var list = new List<Page>();
            var page = Application.Current?.MainPage;
            var modal = page?.Navigation.ModalStack.LastOrDefault();
            if (modal != null) page = modal;
            while (page != null && !list.Contains(page))
            {
                list.Add(page);
                page = page is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (page as IPageContainer<Page>)?.CurrentPage;
            }
            return list;
        }

        /// <summary>What a platform does after each frame: pages on screen are platform-enabled and get Appearing/Disappearing.</summary>
        void Sync()
        {
            if (Activity == null || Application.Current == null) return;
            for (var round = 0; round < 5; round++)
            {
                var chain = Chain();
                foreach (var page in chain.Concat(PopupNavigation.Instance.PopupStack))
                    if (!page.IsPlatformEnabled) page.IsPlatformEnabled = true;
                if (chain.SequenceEqual(_shown)) return;
                var old = _shown;
                _shown = chain;
                foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p))) page.SendDisappearing();
                foreach (var page in chain.Where(p => !old.Contains(p))) page.SendAppearing();
            }
        }
        #endregion

        #region Rendering
        /// <summary>The screen as text; numbers in it are what commands refer to.</summary>
        public string Render() => UiLoop.Invoke(RenderNow);

        string RenderNow()
        {
            Sync();
            _targets.Clear();
            _tools.Clear();
            _tabs = null;
            _rendered = true;
            _out = new StringBuilder();
            if (Activity == null) return "(starting)\n";
            if (Closed) return "(app closed)\n";
            var dialog = _dialogs.LastOrDefault();
            if (dialog != null)
            {
                Line("", $"== {dialog.Kind}{(string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title)} ==");
                Text("", dialog.Message);
                Line("", dialog.Extra);
                Line("", "answer: " + string.Join(" | ", dialog.Answers));
                return _out.ToString();
            }
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                Line("", $"== popup: {Clean(popup.Title) ?? popup.GetType().Name} ==");
                Walk(popup, "", true);
                return _out.ToString();
            }
            var chain = Chain();
            if (chain.Count == 0) return "(blank screen)\n";
            var leaf = chain[chain.Count - 1];
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            var back = nav != null && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(leaf) ? "< " : "";
            var titled = nav?.CurrentPage ?? leaf;
            var titleView = NavigationPage.GetTitleView(titled);
            Line("", $"== {back}{Clean(titled.Title) ?? (titleView != null ? TextOf(titleView) : null) ?? titled.GetType().Name} ==");
            _tabs = chain.OfType<MultiPage<Page>>().LastOrDefault();
            if (_tabs != null)
                Line("", "tabs: " + string.Join("  ", _tabs.Children.Select((c, i) =>
                    $"[{i + 1}] {Clean(c.Title) ?? c.GetType().Name}{(c == _tabs.CurrentPage ? "*" : "")}")));
            _tools.AddRange(chain.SelectMany(p => p.ToolbarItems));
            if (_tools.Count > 0)
                Line("", "tools: " + string.Join("  ", _tools.Select((t, i) => $"[{i + 1}] {ToolText(t)}{(t.IsEnabled ? "" : " (disabled)")}")));
            if (leaf.IsBusy) Line("", "(busy)");
            Walk(leaf, "", true);
            return _out.ToString();
        }

        void Line(string indent, string text)
        {
            if (!string.IsNullOrEmpty(text)) _out.Append(indent).Append(text).Append('\n');
        }

        void Text(string indent, string text)
        {
            foreach (var line in (text ?? "").Split('\n')) Line(indent, Clean(line));
        }

        void Number(string indent, Target target, string text)
        {
            _targets.Add(target);
            var flags = "";
            if (target.Element is VisualElement v && !v.IsEnabled || target.Cell != null && !target.Cell.IsEnabled) flags += " (disabled)";
            if ((target.Kind == null ? EffectCommandOf(target.Element, true) : target.Row != null ? LongPressOf(target.Row) : default).Item1 != null)
                flags += " (hold)";
            if (target.Element is View sv && sv.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any()) flags += " (swipe)";
            Line(indent, $"[{_targets.Count}] {text}{flags}");
        }

        void Number(string indent, Element element, string text) => Number(indent, new Target { Element = element }, text);

        /// <summary>Shows an element and its children; inside a tappable group (texts false) only the controls show.</summary>
        void Walk(Element e, string indent, bool texts)
        {
            if (e == null || e is VisualElement ve && !ve.IsVisible) return;
            switch (e)
            {
                case Label l:
                    if (Actionable(l)) Number(indent, l, Clean(LabelText(l)) ?? Name(l) ?? "(label)");
                    else if (texts) Text(indent, LabelText(l));
                    return;
                case Button b: Number(indent, b, $"button: {ButtonText(b)}"); return;
                case ImageButton ib: Number(indent, ib, $"button: {Name(ib) ?? "(image)"}"); return;
                case Entry en: Number(indent, en, $"entry{Label(en.Placeholder)}: \"{(en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text)}\""); return;
                case Editor ed: Number(indent, ed, $"editor{Label(ed.Placeholder)}: \"{ed.Text}\""); return;
                case SearchBar sb: Number(indent, sb, $"search{Label(sb.Placeholder)}: \"{sb.Text}\""); return;
                case Switch sw: Number(indent, sw, $"switch{Label(Name(sw))}: {(sw.IsToggled ? "on" : "off")}"); return;
                case CheckBox cb: Number(indent, cb, $"checkbox{Label(Name(cb))}: {(cb.IsChecked ? "[x]" : "[ ]")}"); return;
                case Picker pk:
                    Number(indent, pk, $"picker{Label(Clean(pk.Title) ?? Name(pk))}: {(pk.SelectedIndex >= 0 && pk.SelectedIndex < pk.Items.Count ? pk.Items[pk.SelectedIndex] : "-")} ({string.Join(" | ", pk.Items)})");
                    return;
                case DatePicker dp: Number(indent, dp, $"date{Label(Name(dp))}: {dp.Date:yyyy-MM-dd}"); return;
                case TimePicker tp: Number(indent, tp, $"time{Label(Name(tp))}: {tp.Time:hh\\:mm}"); return;
                case Slider sl: Number(indent, sl, $"slider{Label(Name(sl))}: {sl.Value:0.##} ({sl.Minimum:0.##}..{sl.Maximum:0.##})"); return;
                case Stepper st: Number(indent, st, $"stepper{Label(Name(st))}: {st.Value:0.##} ({st.Minimum:0.##}..{st.Maximum:0.##})"); return;
                case ActivityIndicator ai: if (ai.IsRunning) Line(indent, "(busy)"); return;
                case ProgressBar pb: Line(indent, $"progress: {pb.Progress:P0}"); return;
                case WebView w: Web(w, indent); return;
                case ListView lv: Rows(lv, indent); return;
                case ItemsView iv: Items(iv, indent); return;
                case RefreshView rv when rv.Command != null:
                    Number(indent, new Target { Element = rv, Kind = "refresh" }, rv.IsRefreshing ? "(refreshing)" : "(pull to refresh)");
                    break;
            }
            if (e is View view && Actionable(view))
            {
                Number(indent, view, TextOf(view) ?? Name(view) ?? $"({view.GetType().Name})");
                foreach (var child in Children(e)) Walk(child, indent + "  ", false);
                return;
            }
            foreach (var child in Children(e)) Walk(child, indent, texts);
        }

        /// <summary>The controls inside a row; the row's own view is the row unless it takes taps itself.</summary>
        void WalkRow(View row, string indent)
        {
            if (row == null) return;
            if (row.GestureRecognizers.Any() || EffectCommandOf(row, false).Item1 != null) Walk(row, indent, false);
            else foreach (var child in Children(row)) Walk(child, indent, false);
        }

        static string Label(string text) => string.IsNullOrEmpty(text = Clean(text)) ? "" : " " + text;

        static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case ContentPage p: return new[] { p.Content };
                case ScrollView s: return new[] { s.Content };
                case ContentView c when c.ControlTemplate == null: return new[] { c.Content };
                case Grid g: return g.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
                case ListView _: case ItemsView _: return Enumerable.Empty<Element>();
            }
            return ((IElementController)e).LogicalChildren;
        }

        void Rows(ListView lv, string indent)
        {
            if (lv.Header is View header) Walk(header, indent, true);
            else if (lv.Header != null && lv.HeaderTemplate == null) Text(indent, lv.Header.ToString());
            if (lv.IsPullToRefreshEnabled)
                Number(indent, new Target { Element = lv, Kind = "refresh" }, lv.IsRefreshing ? "(refreshing)" : "(pull to refresh)");
            var items = lv.TemplatedItems;
            var count = 0;
            void Row(int g, int i, Cell cell)
            {
                // Only the first 100 rows are listed, while a real list view scrolls to all of
                // them.
                if (++count > 100) return;
                var selected = lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext) ? " *" : "";
                var row = (cell as ViewCell)?.View;
                Number(indent, new Target { Element = lv, Kind = "row", List = lv, Group = g, Index = i, Cell = cell, Row = row }, $"row: {CellText(cell)}{selected}");
                WalkRow(row, indent + "  ");
            }
            if (lv.IsGroupingEnabled)
                for (var g = 0; g < items.Count; g++)
                {
                    Line(indent, "# " + CellText(items[g]));
                    var group = ((ITemplatedItemsList<Cell>)items).GetGroup(g);
                    for (var i = 0; i < group.Count; i++) Row(g, i, group[i]);
                }
            else
                for (var i = 0; i < items.Count; i++) Row(0, i, items[i]);
            if (count == 0) Line(indent, "(no rows)");
            if (count > 100) Line(indent, $"(... {count - 100} more rows)");
            if (lv.Footer is View footer) Walk(footer, indent, true);
            else if (lv.Footer != null && lv.FooterTemplate == null) Text(indent, lv.Footer.ToString());
        }

        string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return Join(t.Text, t.Detail);
                case SwitchCell s: return Join(s.Text, s.On ? "on" : "off");
                case EntryCell en: return Join(en.Label, $"\"{en.Text}\"");
                case ViewCell v: return TextOf(v.View) ?? Clean(cell.BindingContext?.ToString()) ?? "";
            }
            return Clean(cell?.BindingContext?.ToString()) ?? "";
        }

        static string Join(params string[] parts) => string.Join(" | ", parts.Select(Clean).Where(p => p != null));

        void Items(ItemsView iv, string indent)
        {
            var source = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (iv is StructuredItemsView siv && siv.Header is View header) Walk(header, indent, true);
            if (source.Count == 0)
            {
                if (iv.EmptyView is View empty) Walk(empty, indent, true);
                else Text(indent, iv.EmptyView?.ToString() ?? "(no items)");
            }
            var views = _itemViews.GetOrCreateValue(iv);
            var used = new HashSet<View>();
            var selectable = iv as SelectableItemsView;
            void Row(object item)
            {
                var view = ItemView(iv, iv.ItemTemplate, item, views);
                if (view != null) used.Add(view);
                if (selectable != null && selectable.SelectionMode != SelectionMode.None)
                {
                    var selected = selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item) : selectable.SelectedItems?.Contains(item) == true;
                    Number(indent, new Target { Element = iv, Kind = "row", Items = selectable, Item = item, Row = view },
                        $"row: {(view != null ? TextOf(view) : Clean(item?.ToString())) ?? ""}{(selected ? " *" : "")}");
                    WalkRow(view, indent + "  ");
                }
                else if (view != null) Walk(view, indent, true);
                else Text(indent, item?.ToString());
            }
            foreach (var item in source)
                if (iv is GroupableItemsView g && g.IsGrouped && item is IEnumerable group)
                {
                    var head = ItemView(iv, g.GroupHeaderTemplate, item, views);
                    if (head != null) used.Add(head);
                    Line(indent, "# " + (head != null ? TextOf(head) : Clean(item.ToString())));
                    foreach (var sub in group) Row(sub);
                }
                else Row(item);
            foreach (var stale in views.Where(p => !used.Contains(p.Value)).Select(p => p.Key).ToList()) views.Remove(stale);
        }

        /// <summary>What a renderer does for an item: the template's view, bound to the item (kept while the item is shown).</summary>
        static View ItemView(ItemsView iv, DataTemplate template, object item, Dictionary<object, View> views)
        {
            if (item == null) return null;
            if (views.TryGetValue(item, out var view)) return view;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, iv);
            var content = template?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return null;
            view.Parent = iv;
            view.BindingContext = item;
            return views[item] = view;
        }

        /// <summary>A web view loads its page as a browser would and shows its text.</summary>
        void Web(WebView w, string indent)
        {
            var state = _webs.GetOrCreateValue(w);
            if (!state.Hooked)
            {
                state.Hooked = true;
                ((IWebViewController)w).ReloadRequested += (s, a) => { state.Key = null; UiLoop.Post(() => Load(w, state)); };
            }
            var url = (w.Source as UrlWebViewSource)?.Url;
            Line(indent, "web: " + (url ?? "(page)"));
            Load(w, state);
            var lines = (state.Text ?? "").Split('\n').Select(Clean).Where(l => l != null).ToList();
            // Only the first 20 text lines show; no layout, images or scripts are run.
            foreach (var line in lines.Take(20)) Line(indent + "  ", line);
            if (lines.Count > 20) Line(indent + "  ", $"(... {lines.Count - 20} more lines)");
        }

        async void Load(WebView w, WebState state)
        {
            var url = (w.Source as UrlWebViewSource)?.Url;
            var html = (w.Source as HtmlWebViewSource)?.Html;
            var key = url ?? html;
            if (key == null || key == state.Key) return;
            state.Key = key;
            state.Text = "(loading)";
            Interlocked.Increment(ref _loading);
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, w.Source, url);
            w.SendNavigating(navigating);
            var result = WebNavigationResult.Success;
            if (navigating.Cancel) result = WebNavigationResult.Cancel;
            else if (url == null) state.Text = PlainText(html);
            else
                try { state.Text = PlainText(await Http.GetStringAsync(url)); }
                catch (OperationCanceledException) { result = WebNavigationResult.Timeout; }
                catch (Exception e) when (e is HttpRequestException || e is ArgumentException || e is InvalidOperationException) { result = WebNavigationResult.Failure; }
            if (result != WebNavigationResult.Success) state.Text = "(page not loaded: " + result + ")";
            Interlocked.Decrement(ref _loading);
            if (state.Key == key) w.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, w.Source, url, result));
        }

        static string PlainText(string html)
        {
            html = Regex.Replace(html ?? "", "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<(br|/p|/div|/li|/h[1-6]|/tr|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
            return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }

        string TextOf(Element e)
        {
            var parts = new List<string>();
            Collect(e, parts);
            var text = string.Join(" | ", parts);
            return text.Length == 0 ? null : text.Length > 200 ? text.Substring(0, 197) + "..." : text;
        }

        void Collect(Element e, List<string> parts)
        {
            if (e == null || e is VisualElement v && !v.IsVisible) return;
            string text;
            switch (e)
            {
                case Label l: text = LabelText(l); break;
                case Button b: text = ButtonText(b); break;
                case InputView input: text = input is Entry en && en.IsPassword ? "***" : input.Text; break;
                case Switch sw: text = sw.IsToggled ? "on" : "off"; break;
                case Picker p: text = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : null; break;
                case ListView _: case ItemsView _: case WebView _: return;
                default:
                    foreach (var child in Children(e)) Collect(child, parts);
                    return;
            }
            if ((text = Clean(text)) != null) parts.Add(text);
        }

        static string LabelText(Label l)
        {
            var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
            return l.TextTransform == TextTransform.Uppercase ? text?.ToUpperInvariant() : l.TextTransform == TextTransform.Lowercase ? text?.ToLowerInvariant() : text;
        }

        static string ButtonText(Button b)
        {
            var text = b.TextTransform == TextTransform.Uppercase ? b.Text?.ToUpperInvariant() : b.Text;
            return Clean(text) ?? Name(b) ?? "(icon)";
        }

        static string ToolText(ToolbarItem t) =>
            Clean(t.Text) ?? Clean(AutomationProperties.GetName(t)) ?? Clean((t.IconImageSource as FileImageSource)?.File) ?? "(icon)";

        static string Name(Element e) => Clean(AutomationProperties.GetName(e));

        /// <summary>One line of text without icon-font glyphs (private-use characters).</summary>
        static string Clean(string s)
        {
            if (s == null) return null;
            var sb = new StringBuilder();
            foreach (var ch in s)
                if (ch < '\uE000' || ch > '\uF8FF') sb.Append(char.IsWhiteSpace(ch) ? ' ' : ch);
            var result = Regex.Replace(sb.ToString(), " {2,}", " ").Trim();
            return result.Length == 0 ? null : result;
        }
        #endregion

        #region Touch
        bool Actionable(View v) =>
            v.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is SwipeGestureRecognizer) ||
            EffectCommandOf(v, false).Item1 != null || EffectCommandOf(v, true).Item1 != null;

        /// <summary>Commands attached through effects: a type named *LongPress*Effect with Command/CommandParameter,
        /// or any *Effect with LongPressCommand/LongPressCommandParameter (long press) or Command/CommandParameter (tap).</summary>
        (ICommand, object) EffectCommandOf(Element e, bool longPress)
        {
            if (e == null) return (null, null);
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != _assemblyCount)
            {
                _assemblyCount = assemblies.Length;
                ScanEffects(assemblies);
            }
            foreach (var effect in _effects.Where(x => x.LongPress == longPress))
                if (e.GetValue(effect.Command) is ICommand command)
                    return (command, effect.Parameter == null ? null : e.GetValue(effect.Parameter));
            return (null, null);
        }

        void ScanEffects(Assembly[] assemblies)
        {
            foreach (var assembly in assemblies)
            {
                if (assembly.IsDynamic || !_scanned.Add(assembly)) continue;
                var name = assembly.GetName().Name;
                if (name.StartsWith("System") || name.StartsWith("Microsoft") || name.StartsWith("Xamarin.Forms") || name == "mscorlib" || name == "netstandard")
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types.Where(t => t.Name.EndsWith("Effect")))
                {
                    BindableProperty Field(string field) => type.GetField(field, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as BindableProperty;
                    if (Field("LongPressCommandProperty") is BindableProperty held)
                        _effects.Add(new EffectCommand { Command = held, Parameter = Field("LongPressCommandParameterProperty"), LongPress = true });
                    if (Field("CommandProperty") is BindableProperty command)
                        _effects.Add(new EffectCommand { Command = command, Parameter = Field("CommandParameterProperty"), LongPress = type.Name.Contains("LongPress") });
                }
            }
        }

        /// <summary>The long-press command of the element, else of something inside it, else of what holds it.</summary>
        (ICommand, object) LongPressOf(Element e)
        {
            var found = Find(e);
            for (var up = e.Parent; found.Item1 == null && up != null && !(up is Page); up = up.Parent) found = EffectCommandOf(up, true);
            return found;

            (ICommand, object) Find(Element x)
            {
                var own = EffectCommandOf(x, true);
                if (own.Item1 != null || x is ListView || x is ItemsView) return own;
                foreach (var child in Children(x).Where(c => c != null))
                    if ((own = Find(child)).Item1 != null) return own;
                return own;
            }
        }

        static void Focus(VisualElement v, bool focused)
        {
            if (v.IsFocused != focused) ((IElementController)v).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        string Tap(Target t)
        {
            if (t.Kind == "row") return Select(t);
            var e = t.Element;
            if (e is VisualElement ve && !ve.IsEnabled) return "it is disabled";
            if (t.Kind == "refresh")
            {
                if (e is ListView lv) lv.BeginRefresh();
                else ((RefreshView)e).IsRefreshing = true;
                return null;
            }
            switch (e)
            {
                // Pressed, Released, then Clicked, in the order a touch on an Android button
                // raises them.
                case Button b: b.SendPressed(); b.SendReleased(); b.SendClicked(); return null;
                case ImageButton ib: ib.SendPressed(); ib.SendReleased(); ib.SendClicked(); return null;
                case Switch _: case CheckBox _: return Toggle(t);
                case InputView _: return "type into it: type N text";
                case Picker _: case DatePicker _: case TimePicker _: case Slider _: case Stepper _: return "set it: pick N value";
            }
            var view = (View)e;
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Any(g => g.NumberOfTapsRequired <= 1)) taps = taps.Where(g => g.NumberOfTapsRequired <= 1).ToList();
            foreach (var tap in taps) tap.SendTapped(view);
            var (command, parameter) = EffectCommandOf(view, false);
            if (command != null && command.CanExecute(parameter)) command.Execute(parameter);
            return taps.Count > 0 || command != null ? null : "nothing happens";
        }

        string LongPress(Target t)
        {
            var (command, parameter) = LongPressOf(t.Row ?? (Element)t.Cell ?? t.Element);
            if (command == null) return "nothing to hold there";
            if (command.CanExecute(parameter)) command.Execute(parameter);
            return null;
        }

        string Type(Target t, string text)
        {
            if (!(t.Element is VisualElement v) || !v.IsEnabled) return "you can't type there";
            if (t.Cell is EntryCell cell) { cell.Text = text; cell.SendCompleted(); return null; }
            if (t.Element is InputView input && input.IsReadOnly) return "it is read-only";
            if (t.Element is InputView max && max.MaxLength >= 0 && text.Length > max.MaxLength) text = text.Substring(0, max.MaxLength);
            switch (t.Element)
            {
                case Entry en: Focus(en, true); en.Text = text; Focus(en, false); en.SendCompleted(); return null;
                case Editor ed: Focus(ed, true); ed.Text = text; Focus(ed, false); ed.SendCompleted(); return null;
                case SearchBar sb: Focus(sb, true); sb.Text = text; sb.OnSearchButtonPressed(); Focus(sb, false); return null;
            }
            return "you can't type there";
        }

        string Toggle(Target t)
        {
            if (t.Element is VisualElement v && !v.IsEnabled) return "it is disabled";
            switch (t.Element)
            {
                case Switch sw: sw.IsToggled = !sw.IsToggled; return null;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return null;
            }
            if (t.Cell is SwitchCell sc) { sc.On = !sc.On; return null; }
            return "nothing to toggle there";
        }

        string Pick(Target t, string value)
        {
            if (!(t.Element is VisualElement v) || !v.IsEnabled) return "it is disabled";
            var number = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d);
            switch (t.Element)
            {
                case Picker p:
                    var items = p.Items.ToList();
                    var index = items.FindIndex(i => Same(i, value));
                    if (index < 0 && int.TryParse(value, out var n) && n >= 1 && n <= items.Count) index = n - 1;
                    if (index < 0 && items.Count(i => i?.IndexOf(value ?? "", StringComparison.OrdinalIgnoreCase) >= 0) == 1)
                        index = items.FindIndex(i => i?.IndexOf(value ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (index < 0) return $"no item \"{value}\"";
                    Focus(p, true);
                    p.SelectedIndex = index;
                    Focus(p, false);
                    return null;
                case DatePicker dp when DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    dp.Date = date.Date; return null;
                case TimePicker tp when TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time):
                    tp.Time = time; return null;
                case Slider s when number: s.Value = Math.Max(s.Minimum, Math.Min(s.Maximum, d)); return null;
                case Stepper s when number: s.Value = Math.Max(s.Minimum, Math.Min(s.Maximum, d)); return null;
            }
            return $"can't set \"{value}\" there";
        }

        string Select(Target t)
        {
            if (t.List != null)
            {
                if (!t.Cell.IsEnabled || !t.List.IsEnabled) return "it is disabled";
                t.List.NotifyRowTapped(t.Group, t.Index, t.Cell);
                return null;
            }
            if (t.Items != null)
            {
                if (!t.Items.IsEnabled) return "it is disabled";
                switch (t.Items.SelectionMode)
                {
                    case SelectionMode.Single: t.Items.SelectedItem = t.Item; return null;
                    case SelectionMode.Multiple:
                        if (!t.Items.SelectedItems.Remove(t.Item)) t.Items.SelectedItems.Add(t.Item);
                        return null;
                }
            }
            return "that is not a list row";
        }

        string Swipe(Target t, string direction)
        {
            if (!Enum.TryParse<SwipeDirection>(direction, true, out var dir)) return "swipe left, right, up or down";
            var swipes = (t.Element as View)?.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(g => g.Direction.HasFlag(dir)).ToList();
            if (swipes == null || swipes.Count == 0) return "nothing happens";
            foreach (var swipe in swipes) swipe.SendSwiped((View)t.Element, dir);
            return null;
        }

        /// <summary>Carries out one command on the UI thread; returns an error text, or null.</summary>
        string Do(string verb, string arg)
        {
            if (Activity == null) return "the app is not running";
            if (Closed) return "the app is closed";
            if (!_rendered) RenderNow();
            var dialog = _dialogs.LastOrDefault();
            switch (verb)
            {
                case "answer":
                    if (dialog == null) return "no dialog is open";
                    var done = dialog.Answer(arg);
                    if (done == null) return $"\"{arg}\" is not an answer here";
                    _dialogs.Remove(dialog);
                    done();
                    return null;
                case "back":
                    if (dialog != null)
                    {
                        _dialogs.Remove(dialog);
                        dialog.Dismiss();
                        return null;
                    }
                    var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
                    if (popup != null)
                    {
                        if (!popup.SendBackButtonPressedToPopup()) PopupNavigation.Instance.PopAsync();
                        return null;
                    }
                    Activity.OnBackPressed();
                    return null;
            }
            if (dialog != null) return "a dialog is open: answer it, or go back";
            if (!int.TryParse(arg.Split(' ')[0], out var n) || n < 1) return Help;
            var rest = arg.IndexOf(' ') < 0 ? "" : arg.Substring(arg.IndexOf(' ') + 1);
            switch (verb)
            {
                case "tool":
                    if (n > _tools.Count) return $"there is no tool {n}";
                    if (!_tools[n - 1].IsEnabled) return "it is disabled";
                    ((IMenuItemController)_tools[n - 1]).Activate();
                    return null;
                case "tab":
                    if (_tabs == null || n > _tabs.Children.Count) return $"there is no tab {n}";
                    _tabs.CurrentPage = _tabs.Children[n - 1];
                    return null;
            }
            if (n > _targets.Count) return $"there is no {n} on the screen";
            var target = _targets[n - 1];
            switch (verb)
            {
                case "tap": return Tap(target);
                case "longpress": return LongPress(target);
                case "type": return Type(target, rest);
                case "toggle": return Toggle(target);
                case "pick": return Pick(target, rest);
                case "select": return Select(target);
                case "swipe": return Swipe(target, rest);
            }
            return Help;
        }

        /// <summary>Runs one command as the user (not on the UI thread), lets the app settle, and returns the new screen
        /// (an error line starting with "! " first when the command could not be done).</summary>
        public string Execute(string command)
        {
            command = (command ?? "").Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            string error = null;
            switch (verb)
            {
                case "":
                case "screen": break;
                case "wait":
                    if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds)) Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    else error = "wait S (seconds)";
                    break;
                case "quit":
                    UiLoop.Invoke(() => Activity?.Finish());
                    break;
                case "tap": case "longpress": case "type": case "toggle": case "pick": case "select": case "swipe":
                case "tool": case "tab": case "answer": case "back":
                    error = UiLoop.Invoke(() =>
                    {
                        try { return Do(verb, arg); }
                        catch (Exception e) { UiLoop.Report(e); return null; }
                    });
                    break;
                case "open":
                    if (Uri.TryCreate(arg, UriKind.Absolute, out var link)) UiLoop.Invoke(() => Xamarin.Forms.Application.Current?.SendOnAppLinkRequestReceived(link));
                    else error = Help;
                    break;
                default: error = Help; break;
            }
            UiLoop.WaitIdle(SettleQuietMs, SettleMaxMs);
            var screen = Render();
            if (_loading > 0)
            {
                // A page just shown started loading web content: wait for it as a user would.
                for (var waited = 0; _loading > 0 && waited < SettleMaxMs; waited += 20) Thread.Sleep(20);
                UiLoop.WaitIdle(SettleQuietMs, SettleMaxMs);
                screen = Render();
            }
            return error == null ? screen : "! " + error + "\n" + screen;
        }
        #endregion
    }
}
