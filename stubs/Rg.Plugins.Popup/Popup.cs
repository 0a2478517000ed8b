// Stand-in for Rg.Plugins.Popup: a PopupPage is a page shown on top of the current page; the popup
// stack is kept by PopupNavigation, and the text screen shows its top page.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty SystemPaddingProperty = BindableProperty.Create(nameof(SystemPadding), typeof(Thickness), typeof(PopupPage), default(Thickness));
        public static readonly BindableProperty HasKeyboardOffsetProperty = BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty KeyboardOffsetProperty = BindableProperty.Create(nameof(KeyboardOffset), typeof(double), typeof(PopupPage), 0d);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public Thickness SystemPadding { get => (Thickness)GetValue(SystemPaddingProperty); set => SetValue(SystemPaddingProperty, value); }
        public bool HasKeyboardOffset { get => (bool)GetValue(HasKeyboardOffsetProperty); set => SetValue(HasKeyboardOffsetProperty, value); }
        public double KeyboardOffset { get => (double)GetValue(KeyboardOffsetProperty); set => SetValue(KeyboardOffsetProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }

        /// <summary>Called once the popup is on screen (there is no animation here).</summary>
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        internal Task AppearedAsync()
        {
            SendAppearing();
            return OnAppearingAnimationEndAsync();
        }

        /// <summary>The back key closes a popup unless the page handles it itself.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>The back key on a popup: true when the page handled it itself.</summary>
        public bool SendBackButtonPressedToPopup() => OnBackButtonPressed();
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        /// <summary>
        /// The animate argument is ignored and the page appears at once in this stub, unlike
        /// Rg.Plugins.Popup, which can animate it.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (Application.Current != null && page.Parent == null)
                page.Parent = Application.Current;
            _stack.Add(page);
            await page.AppearedAsync();
        }

        /// <summary>
        /// An empty stack is a no-op in this stub, unlike Rg.Plugins.Popup, which throws when there
        /// is no page to pop.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count > 0)
                Remove(_stack[_stack.Count - 1]);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            while (_stack.Count > 0)
                Remove(_stack[_stack.Count - 1]);
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            Remove(page);
            return Task.CompletedTask;
        }

        void Remove(PopupPage page)
        {
            if (!_stack.Remove(page))
                return;
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}
