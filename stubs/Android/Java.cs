// Stand-in for the Java.Lang and Java.Util bindings of Mono.Android: the base object, exceptions and the phone's locale.
using System.Globalization;
using Stubs;

namespace Java.Lang
{
    public class Object { }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message) { }
    }
}

namespace Java.Util
{
    /// <summary>The phone's locale, from the device file's "locale" (e.g. "en-US").</summary>
    public class Locale : Java.Lang.Object
    {
        readonly string _tag;
        Locale(string tag) => _tag = string.IsNullOrEmpty(tag) ? "en-US" : tag.Replace('_', '-');

        public static Locale Default => new Locale(DeviceFile.Get<string>("locale"));

        /// <summary>ISO 639-2 three-letter language code, as "eng".</summary>
        public string ISO3Language
        {
            get
            {
                var language = _tag.Split('-')[0].ToLowerInvariant();
                try
                {
                    var iso3 = CultureInfo.GetCultureInfo(language).ThreeLetterISOLanguageName;
                    return iso3.Length == 3 && iso3 != "ivl" ? iso3 : language;
                }
                catch (CultureNotFoundException) { return language; }
            }
        }

        public override string ToString() => _tag.Replace('-', '_');
    }
}
