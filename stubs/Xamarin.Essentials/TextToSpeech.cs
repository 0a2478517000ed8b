// Stand-in for Xamarin.Essentials TextToSpeech: speaking is a host-log line "speak: <text>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public class Locale
    {
        internal Locale(string tag)
        {
            var parts = tag.Split('-', '_');
            Language = parts[0].ToLowerInvariant();
            try { Name = CultureInfo.GetCultureInfo(tag).EnglishName; }
            catch (CultureNotFoundException) { Name = tag; }
        }

        public string Language { get; }
        public string Name { get; }
    }

    public class SpeechOptions
    {
        public Locale Locale { get; set; }
    }

    /// <summary>The voices are the device-file list "ttsLocales" (e.g. "en-US"), else the phone's "locale".</summary>
    public static class TextToSpeech
    {
        public static Task<IEnumerable<Locale>> GetLocalesAsync()
        {
            var tags = DeviceFile.Get<string[]>("ttsLocales") ?? new[] { DeviceFile.Get("locale", "en-US") };
            return Task.FromResult<IEnumerable<Locale>>(tags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => new Locale(t)).ToList());
        }

        /// <summary>
        /// options is ignored in this stub, while Xamarin.Essentials speaks with its Locale.
        /// </summary>
        public static Task SpeakAsync(string text, SpeechOptions options, CancellationToken cancelToken = default)
        {
            if (string.IsNullOrWhiteSpace(text)) throw new ArgumentNullException(nameof(text), "Text cannot be null or empty.");
            if (!cancelToken.IsCancellationRequested)
                DeviceFile.Log("speak: " + text);
            return Task.CompletedTask;
        }
    }
}
