using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleVik.Features.LightRail.Demo.Views.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LightRailListView : ContentView
    {
        /// <summary>
        /// Shared owner type for every BindableProperty below; each must name this class so XAML
        /// bindings through x:Reference Me resolve on this view.
        /// </summary>
        static readonly Type DeclaringType = typeof(LightRailListView);

        /// <summary>
        /// Defaults to empty so the "Refresh {0}" and "Hide {0}" formats never get a null title.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: nameof(Title),
                returnType: typeof(string),
                declaringType: DeclaringType,
                defaultValue: string.Empty);

        /// <summary>
        /// Null means no data yet: the list and hide button stay hidden and the top button shows
        /// the bare title; any non-null value, even an empty list, shows them.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemsSource),
                returnType: typeof(IEnumerable),
                declaringType: DeclaringType);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemTemplate),
                returnType: typeof(DataTemplate),
                declaringType: DeclaringType);

        /// <summary>
        /// Drives the RefreshView spinner one way only, so the hosting page must clear it when
        /// loading ends.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(
                propertyName: nameof(IsBusy),
                returnType: typeof(bool),
                declaringType: DeclaringType,
                defaultValue: false);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(
                propertyName: nameof(RefreshCommand),
                returnType: typeof(ICommand),
                declaringType: DeclaringType);

        public static readonly BindableProperty HideCommandProperty =
            BindableProperty.Create(
                propertyName: nameof(HideCommand),
                returnType: typeof(ICommand),
                declaringType: DeclaringType);

        /// <summary>
        /// Read-only wrappers; the hosting page sets these only through the bindable properties.
        /// </summary>
        public virtual string Title => (string)GetValue(TitleProperty);

        public virtual IEnumerable ItemsSource => (IEnumerable)GetValue(ItemsSourceProperty);

        public virtual DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public virtual bool IsBusy => (bool)GetValue(IsBusyProperty);

        public virtual ICommand RefreshCommand => (ICommand)GetValue(RefreshCommandProperty);

        public virtual ICommand HideCommand => (ICommand)GetValue(HideCommandProperty);

        public LightRailListView()
        {
            InitializeComponent();
        }
    }
}
