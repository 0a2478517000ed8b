using EvleVik.Controls;
using EvleVik.Converters;
using EvleVik.Helpers;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;

namespace EvleVik.Views.BaseViews
{
    /// <summary>
    /// Base page typed by its view model. ViewModel casts BindingContext to T, so reading it throws
    /// if the context is set to anything that is neither null nor a T.
    /// </summary>
    public class BaseContentPage<T> : XfContentPage, IBaseContentPage
        where T : BaseViewModel
    {
        private ToolbarItem _navigationToolbarItem;
        private ToolbarItem _toolsToolbarItem;

        #region Properties

        public static readonly BindableProperty HeaderTextProperty =
            BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(BaseContentPage<T>), default(string));

        public virtual string HeaderText
        {
            get => (string) GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        public static readonly BindableProperty NavigationFAIconProperty =
            BindableProperty.Create(nameof(NavigationFAIcon), typeof(string), typeof(BaseContentPage<T>), default(string));

        public virtual string NavigationFAIcon
        {
            get => (string)GetValue(NavigationFAIconProperty);
            set => SetValue(NavigationFAIconProperty, value);
        }

        public static readonly BindableProperty ToolsFAIconProperty =
            BindableProperty.Create(nameof(ToolsFAIcon), typeof(string), typeof(BaseContentPage<T>), default(string));

        public virtual string ToolsFAIcon
        {
            get => (string)GetValue(ToolsFAIconProperty);
            set => SetValue(ToolsFAIconProperty, value);
        }

        public static readonly BindableProperty NavigationHelpTextProperty =
            BindableProperty.Create(nameof(NavigationHelpText), typeof(string), typeof(BaseContentPage<T>), default(string));

        public virtual string NavigationHelpText
        {
            get => (string)GetValue(NavigationHelpTextProperty);
            set => SetValue(NavigationHelpTextProperty, value);
        }

        public static readonly BindableProperty ToolsHelpTextProperty =
            BindableProperty.Create(nameof(ToolsHelpText), typeof(string), typeof(BaseContentPage<T>), default(string));

        public virtual string ToolsHelpText
        {
            get => (string)GetValue(ToolsHelpTextProperty);
            set => SetValue(ToolsHelpTextProperty, value);
        }

        #endregion //Properties

        public BaseContentPage()
        {
            _navigationToolbarItem = AddToolbarItem(nameof(NavigationHelpText), nameof(BaseViewModel.NavigationCommand), nameof(NavigationFAIcon));
            _toolsToolbarItem = AddToolbarItem(nameof(ToolsHelpText), nameof(BaseViewModel.ToolsCommand), nameof(ToolsFAIcon));
        }

        #region Methods


        /// <summary>
        /// The three arguments are property names, not values. The name and glyph bind to this
        /// page, while the command binds through the inherited BindingContext, so it resolves on
        /// the view model.
        /// </summary>
        protected virtual ToolbarItem AddToolbarItem(string nameProperty, string commandProperty, string glyphProperty)
        {
            var toolbarItem = new ToolbarItem();
            toolbarItem.SetBinding(AutomationProperties.NameProperty, new Binding(nameProperty) { Source = this });
            toolbarItem.SetBinding(MenuItem.CommandProperty, new Binding(commandProperty));

            // Passing null leaves the glyph unset, so the glyph binding below is its only source.
            var imageSource = ToolbarItemImageSource(null);
            imageSource.SetBinding(FontImageSource.GlyphProperty, new Binding(glyphProperty) { Source = this });
            toolbarItem.IconImageSource = imageSource;

            // One binding drives two properties, so an item whose name property is null or empty
            // is disabled.
            var visibiltyBinding = new Binding(nameProperty, BindingMode.OneWay, new StringIsNotNullOrEmptyConverter()) { Source = this };
            toolbarItem.SetBinding(MenuItem.IsEnabledProperty, visibiltyBinding);
            // SetValue stores the Binding object itself as the property value rather than applying
            // it as a binding.
            toolbarItem.SetValue(AutomationProperties.IsInAccessibleTreeProperty, visibiltyBinding);
            ToolbarItems.Add(toolbarItem);

            return toolbarItem;
        }

        /// <summary>
        /// Only Android and iOS set a font family and size. On other platforms both stay at their
        /// FontImageSource defaults.
        /// </summary>
        protected static FontImageSource ToolbarItemImageSource(string glyph)
        {
            var imageSource = new FontImageSource();

            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    imageSource.FontFamily = "Fonts/ttfs/fa-regular-400.ttf#Regular";
                    imageSource.Size = 22d;
                    break;
                case Device.iOS:
                    imageSource.FontFamily = "Font Awesome 5 Pro";
                    imageSource.Size = 22d;
                    break;
            }

            // An empty or null glyph is skipped so that a glyph binding applied later stays the
            // only source.
            if (!string.IsNullOrEmpty(glyph))
            {
                imageSource.Glyph = glyph;
            }

            return imageSource;
        }

        #endregion //Methods

        #region BaseContentPage

        public virtual T ViewModel
        {
            get => (T)BindingContext;
        }

        public virtual BaseViewModel BindingViewModel => ViewModel;

        #endregion //BaseContentPage

        /// <summary>
        /// The ViewModel getter has no property of its own, so a change to BindingContext is raised
        /// under its name to refresh bindings on ViewModel.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            OnPropertyChanged(nameof(ViewModel));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel?.OnViewAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
