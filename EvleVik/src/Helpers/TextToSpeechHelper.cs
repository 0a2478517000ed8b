using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using EvleVik.Features.Settings.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Locale = Xamarin.Essentials.Locale;

namespace EvleVik.Helpers
{
    /// <summary>
    /// Speaks text through the platform speech engine, or hands it to VoiceOver on iOS when
    /// VoiceOver is running. Only one utterance plays at a time, because each new call cancels the
    /// previous one.
    /// </summary>
    public static class TextToSpeechHelper
    {
        private static CancellationTokenSource _cancellationToken;
        private static readonly Lazy<IAccessibilityService> Lazy = new Lazy<IAccessibilityService>(() => DependencyService.Get<IAccessibilityService>());

        private static SpeechOptions _speechOptions;

        public static IAccessibilityService AccessibilityService => Lazy.Value;

        private static async Task<SpeechOptions> SpeechOptions()
        {
            if(_speechOptions == null)
            {
                // Subscribed only once, when the options are first built. After that, a change to
                // the chosen TTS locale updates the cached options in place.
                Settings.Instance.PropertyChanged += async (sender, args) =>
                {
                    if((args.PropertyName?.Equals(nameof(Settings.TtsLocale)) ?? false) && _speechOptions != null)
                    {
                        var speechOptions = _speechOptions;
                        var speechLocale = await SpeechLocale();
                        speechOptions.Locale = speechLocale;
                    }
                };

                // A null Locale lets the speech engine use its default voice.
                _speechOptions = new SpeechOptions {Locale = await SpeechLocale()};
            }

            return _speechOptions;
        }

        private static async Task<Locale> SpeechLocale()
        {
            if (string.IsNullOrEmpty(Settings.Instance.TtsLocale))
            {
                return null;
            }

            // Matches on the language code only, so the first installed voice with that language
            // wins. If no voice matches, the result is null and the default voice is used.
            return (await TextToSpeech.GetLocalesAsync()).FirstOrDefault(locale => locale.Language.Equals(Settings.Instance.TtsLocale));
        }

        public static async Task SpeakAsync(string text)
        {
            // VoiceOver would talk over the speech engine, so on iOS the text goes to VoiceOver as
            // an announcement instead.
            if (Device.RuntimePlatform == Device.iOS && (AccessibilityService?.IsVoiceOverRunning ?? false))
            {
                AccessibilityService.Announcement(text);
                return;
            }

            await TextToSpeechAsync(text);
        }

        private static async Task TextToSpeechAsync(string text)
        {
            // Stops any speech still running before the token source it depends on is disposed and
            // replaced.
            CancelSpeech();
            try
            {
                _cancellationToken?.Dispose();
                _cancellationToken = new CancellationTokenSource();

                var options = await SpeechOptions();
                await TextToSpeech.SpeakAsync(text, options, _cancellationToken.Token);
            }
            catch (TaskCanceledException)
            {
                //Task cancelled, continue execution
            }
            catch (Exception exception)
            {
                var properties = new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"text", text},
                    };
                // The spoken text is attached so the failure can be traced to its input. Errors
                // are reported and swallowed, never rethrown to the caller.
                Crashes.TrackError(exception, properties);
            }
        }

        public static void CancelSpeech()
        {
            // Does nothing when no speech has started yet or the current one was already
            // cancelled.
            if (_cancellationToken?.IsCancellationRequested ?? true)
            {
                return;
            }

            _cancellationToken.Cancel();
        }
    }
}
