using Xamarin.Forms;

namespace EvleVik.Helpers
{
    /// <summary>
    /// Shows a toast through the platform IToast. With announce the text is also spoken (or handed
    /// to VoiceOver on iOS), for messages a blind user must not miss.
    /// </summary>
    public static class ToastService
    {
        /// <summary>
        /// Looked up on each use, so toasts work once the platform has registered its IToast.
        /// </summary>
        public static IToast Toast => DependencyService.Get<IToast>();

        public static void LongAlert(string message, bool announce = false) => Show(message, announce, true);

        public static void ShortAlert(string message, bool announce = false) => Show(message, announce, false);

        public static void LongAlert(this string message) => LongAlert(message, false);

        public static void ShortAlert(this string message) => ShortAlert(message, false);

        public static void DismissLastAlert() => Device.BeginInvokeOnMainThread(() => Toast?.DismissLastAlert());

        private static void Show(string message, bool announce, bool isLong)
        {
            // An empty message shows nothing. Toasts are made on the UI thread, because callers
            // include BLE and timer callbacks.
            if (string.IsNullOrEmpty(message))
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (isLong)
                    Toast?.LongAlert(message);
                else
                    Toast?.ShortAlert(message);
            });

            if (announce)
                _ = TextToSpeechHelper.SpeakAsync(message);
        }
    }
}
