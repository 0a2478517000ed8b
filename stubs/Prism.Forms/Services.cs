// Stand-in for Prism.Services: page dialogs shown through the current page's DisplayAlert / DisplayActionSheet / DisplayPromptAsync.
using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IActionSheetButton
    {
        string Text { get; }
        bool IsCancel { get; }
        bool IsDestroy { get; }
        void PressButton();
    }

    public class ActionSheetButton : IActionSheetButton
    {
        readonly Action _action;

        ActionSheetButton(string text, Action action, bool isCancel, bool isDestroy)
        {
            Text = text;
            _action = action;
            IsCancel = isCancel;
            IsDestroy = isDestroy;
        }

        public string Text { get; }
        public bool IsCancel { get; }
        public bool IsDestroy { get; }
        public void PressButton() => _action?.Invoke();

        public static IActionSheetButton CreateButton(string text, Action action) => new ActionSheetButton(text, action, false, false);
        public static IActionSheetButton CreateCancelButton(string text, Action action) => new ActionSheetButton(text, action, true, false);
        public static IActionSheetButton CreateDestroyButton(string text, Action action) => new ActionSheetButton(text, action, false, true);
    }

    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
        Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "");
    }

    public class PageDialogService : IPageDialogService
    {
        readonly IContainerExtension _container;

        public PageDialogService(IContainerExtension container) => _container = container;

        Task<T> OnPage<T>(Func<Page, Task<T>> show) => PageUtilities.OnMainThread(() =>
            show(PageUtilities.GetCurrentPage(PageUtilities.GetPopupStack(_container))
                 ?? throw new InvalidOperationException("There is no page to show a dialog on.")));

        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            OnPage(async page => { await page.DisplayAlert(title, message, cancelButton); return true; });

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            OnPage(page => page.DisplayAlert(title, message, acceptButton, cancelButton));

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons) =>
            OnPage(page => page.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons));

        /// <summary>Shows the buttons and runs the chosen one's action; dismissing the sheet counts as Cancel.</summary>
        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            // Null or no buttons leave an empty list and an empty sheet here, unlike Prism, which
            // throws an ArgumentException when no button is supplied.
            buttons = buttons?.Where(b => b != null).ToArray() ?? new IActionSheetButton[0];
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).ToArray();
            var chosen = await DisplayActionSheetAsync(title, cancel?.Text, destroy?.Text, others.Select(b => b.Text).ToArray());
            var button = chosen == null ? cancel : buttons.FirstOrDefault(b => b.Text == chosen);
            button?.PressButton();
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "") =>
            OnPage(page => page.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue));
    }
}
