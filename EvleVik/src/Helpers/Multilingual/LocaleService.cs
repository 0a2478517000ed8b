using System;
using System.Globalization;
using System.Threading;
using Xamarin.Forms;

namespace EvleVik.Helpers.Multilingual
{
    public static class LocaleService
    {
        /// <summary>
        /// Starts with the thread's UI culture until a culture is set explicitly.
        /// </summary>
        private static CultureInfo _currentCultureInfo = Thread.CurrentThread.CurrentUICulture;
        private static string _installedUiCulture;

        /// <summary>
        /// Cached three-letter name of the device UI culture, computed once on first read.
        /// </summary>
        public static string InstalledUiCulture
        {
            get
            {
                if (string.IsNullOrEmpty(_installedUiCulture))
                {
                    _installedUiCulture = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;

                    // When the runtime reports only the invariant culture, the platform ILocale
                    // service is asked instead, if one is registered.
                    if (string.Equals(
                        _installedUiCulture, CultureInfo.InvariantCulture.ThreeLetterISOLanguageName))
                    {
                        var locale = DependencyService.Get<ILocale>();
                        if (locale != null)
                        {
                            _installedUiCulture = locale.InstalledUiCulture;
                        }
                    }
                }

                return _installedUiCulture;
            }
        }

        /// <summary>
        /// Throws CultureNotFoundException for an unknown name, before any state changes.
        /// </summary>
        public static CultureInfo SetCurrentCultureInfo(string cultureInfoName)
        {
            var cultureInfo = new CultureInfo(cultureInfoName);
            CurrentCultureInfo = cultureInfo;
            return cultureInfo;
        }

        public static CultureInfo CurrentCultureInfo
        {
            get => _currentCultureInfo;
            private set
            {
                // The thread culture and the resource culture are set together so resource lookups
                // follow the chosen language.
                Thread.CurrentThread.CurrentUICulture = value;
                Resources.AppResources.Culture = value;

                _currentCultureInfo = value;
            }
        }

        /// <summary>
        /// Gets which layout direction should be used for the current language.
        /// </summary>
        public static TextAlignment TextAlignment
        {
            get
            {
                // Right alignment for right-to-left languages is applied only on iOS; other
                // platforms always get Start.
                if (Device.RuntimePlatform.Equals("iOS") && CurrentCultureInfo.TextInfo.IsRightToLeft)
                {
                    return TextAlignment.End;
                }
                return TextAlignment.Start;
            }
        }
    }
}
