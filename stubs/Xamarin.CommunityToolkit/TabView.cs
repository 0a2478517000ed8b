// Stand-in for Xamarin.CommunityToolkit's TabView and TabViewItem as plain Forms views: a strip of tab
// buttons ("[Selected (badge)]", "Other") and the tab items below it, only the selected one visible.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement { Top, Bottom }

    public class TabViewItem : ContentView
    {
        public static readonly BindableProperty TextProperty = Create<string>(nameof(Text), null);
        /// <summary>
        /// The text and badge colours are stored but never applied to the header button in this
        /// stub, whereas the toolkit paints the tab text and badge with them.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = Create(nameof(TextColor), Color.Default);
        public static readonly BindableProperty TextColorSelectedProperty = Create(nameof(TextColorSelected), Color.Default);
        public static readonly BindableProperty FontSizeProperty = Create(nameof(FontSize), -1d);
        public static readonly BindableProperty BadgeTextProperty = Create<string>(nameof(BadgeText), null);
        public static readonly BindableProperty BadgeTextColorProperty = Create(nameof(BadgeTextColor), Color.Default);
        public static readonly BindableProperty BadgeBackgroundColorProperty = Create(nameof(BadgeBackgroundColor), Color.Default);
        public static readonly BindableProperty IsSelectedProperty = Create(nameof(IsSelected), false,
            (b, _, v) => (((TabViewItem)b).Parent?.Parent?.Parent as TabView)?.ItemSelectionChanged((TabViewItem)b, (bool)v));
        public static readonly BindableProperty TapCommandProperty = Create<ICommand>(nameof(TapCommand), null);

        static BindableProperty Create<T>(string name, T defaultValue, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(T), typeof(TabViewItem), defaultValue, propertyChanged: changed);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color TextColorSelected { get => (Color)GetValue(TextColorSelectedProperty); set => SetValue(TextColorSelectedProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
        public Color BadgeTextColor { get => (Color)GetValue(BadgeTextColorProperty); set => SetValue(BadgeTextColorProperty, value); }
        public Color BadgeBackgroundColor { get => (Color)GetValue(BadgeBackgroundColorProperty); set => SetValue(BadgeBackgroundColorProperty, value); }
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public ICommand TapCommand { get => (ICommand)GetValue(TapCommandProperty); set => SetValue(TapCommandProperty, value); }

        internal string Header
        {
            get
            {
                var text = string.IsNullOrEmpty(BadgeText) ? Text : $"{Text} ({BadgeText})";
                return IsSelected ? $"[{text}]" : text;
            }
        }
    }

    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), 0,
            BindingMode.TwoWay, propertyChanged: (b, _, __) => ((TabView)b).ApplySelection());
        /// <summary>
        /// Stored only: this stub never animates, whereas the toolkit animates tab changes when
        /// this is true.
        /// </summary>
        public static readonly BindableProperty IsTabTransitionEnabledProperty = BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), true);
        public static readonly BindableProperty TabStripHeightProperty = BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d,
            propertyChanged: (b, _, v) => ((TabView)b)._strip.HeightRequest = (double)v);
        public static readonly BindableProperty TabStripPlacementProperty = BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top,
            propertyChanged: (b, _, __) => ((TabView)b).Rebuild());

        readonly StackLayout _strip = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        readonly StackLayout _body = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand };
        readonly StackLayout _root = new StackLayout { Spacing = 0 };
        readonly Dictionary<TabViewItem, Button> _headers = new Dictionary<TabViewItem, Button>();
        bool _applying;

        public TabView()
        {
            Content = _root;
            TabItems.CollectionChanged += (_, __) => Rebuild();
            Rebuild();
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool IsTabTransitionEnabled { get => (bool)GetValue(IsTabTransitionEnabledProperty); set => SetValue(IsTabTransitionEnabledProperty, value); }
        public double TabStripHeight { get => (double)GetValue(TabStripHeightProperty); set => SetValue(TabStripHeightProperty, value); }
        public TabStripPlacement TabStripPlacement { get => (TabStripPlacement)GetValue(TabStripPlacementProperty); set => SetValue(TabStripPlacementProperty, value); }

        void Rebuild()
        {
            foreach (var item in _headers.Keys) item.PropertyChanged -= ItemPropertyChanged;
            _headers.Clear();
            _strip.Children.Clear();
            _body.Children.Clear();
            foreach (var item in TabItems)
            {
                var tab = item;
                var button = new Button { Text = item.Header, Command = new Command(() => Tapped(tab)) };
                if (item.FontSize > 0) button.FontSize = item.FontSize;
                _headers[item] = button;
                item.PropertyChanged += ItemPropertyChanged;
                _strip.Children.Add(button);
                _body.Children.Add(item);
            }
            _root.Children.Clear();
            _root.Children.Add(TabStripPlacement == TabStripPlacement.Top ? _strip : _body);
            _root.Children.Add(TabStripPlacement == TabStripPlacement.Top ? _body : _strip);
            ApplySelection();
        }

        void Tapped(TabViewItem item)
        {
            SelectedIndex = TabItems.IndexOf(item);
            var command = item.TapCommand;
            if (command?.CanExecute(null) == true) command.Execute(null);
        }

        void ApplySelection()
        {
            _applying = true;
            for (var i = 0; i < TabItems.Count; i++)
            {
                TabItems[i].IsSelected = i == SelectedIndex;
                TabItems[i].IsVisible = i == SelectedIndex;
            }
            _applying = false;
        }

        internal void ItemSelectionChanged(TabViewItem item, bool selected)
        {
            if (!_applying && selected && TabItems.Contains(item)) SelectedIndex = TabItems.IndexOf(item);
        }

        void ItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var item = (TabViewItem)sender;
            if (_headers.TryGetValue(item, out var button) && (e.PropertyName == nameof(TabViewItem.Text)
                || e.PropertyName == nameof(TabViewItem.BadgeText) || e.PropertyName == nameof(TabViewItem.IsSelected)))
                button.Text = item.Header;
        }
    }
}
