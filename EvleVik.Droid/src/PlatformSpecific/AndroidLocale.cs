/*
 * Reports the device's default locale as its three-letter ISO 639 language code.
 */
using Java.Util;
using EvleVik.Helpers.Multilingual;

namespace EvleVik.Droid.PlatformSpecific
{
    public class AndroidLocale : ILocale
    {
        public string InstalledUiCulture => Locale.Default.ISO3Language;

    }
}
