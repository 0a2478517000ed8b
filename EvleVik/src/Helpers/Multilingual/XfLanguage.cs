using System;
using System.Collections.Generic;
using System.Linq;
using EvleVik.Models;

namespace EvleVik.Helpers.Multilingual
{
    /// <summary>
    /// Bindable language entry; every string setter ignores case-only changes so no change
    /// notification fires for them.
    /// </summary>
    public class XfLanguage : XfBindableBase
    {
        string _language = string.Empty;
        string _nativeLanguage;
        string _cultureName;
        string _isoLanguageName;
        string _altLanguageName;
        bool _rtl;

        public override string ToString() => NativeLanguage;

        public virtual string Language
        {
            get => _language;
            set
            {
                if (String.Equals(_language, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // AccessibilityName is built from Language, so it is re-raised here.
                SetProperty(ref _language, value);
                OnPropertyChanged(nameof(AccessibilityName));
            }
        }

        public virtual string NativeLanguage
        {
            get => _nativeLanguage;
            set
            {
                if (String.Equals(_nativeLanguage, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                SetProperty(ref _nativeLanguage, value);
            }
        }

        public virtual string CultureName
        {
            get => _cultureName;
            set
            {
                if (String.Equals(_cultureName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // IsCurrentLanguage and AccessibilityName both depend on CultureName and must be
                // re-raised with it.
                SetProperty(ref _cultureName, value);
                OnPropertyChanged(nameof(IsCurrentLanguage));
                OnPropertyChanged(nameof(AccessibilityName));
            }
        }

        public virtual string IsoLanguageName
        {
            get => _isoLanguageName;
            set
            {
                if (String.Equals(_isoLanguageName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                SetProperty(ref _isoLanguageName, value);
            }
        }

        public virtual string AltLanguageName
        {
            get => _altLanguageName;
            set
            {
                if (String.Equals(_altLanguageName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                SetProperty(ref _altLanguageName, value);
            }
        }

        public virtual bool Rtl
        {
            get => _rtl;
            set
            {
                if (_rtl == value)
                {
                    return;
                }

                SetProperty(ref _rtl, value);
            }
        }

        /// <summary>
        /// Supported languages. CultureName must match the stored settings culture name exactly,
        /// because CurrentLanguage compares it case-sensitively.
        /// </summary>
        public static List<XfLanguage> Languages { get; } = new List<XfLanguage>
        {
            new XfLanguage { Language = "English", NativeLanguage = "English", CultureName = "en", IsoLanguageName = "eng" },
            new XfLanguage { Language = "Russian", NativeLanguage = "русский", CultureName = "ru", IsoLanguageName = "rus" },
            new XfLanguage { Language = "Hebrew", NativeLanguage = "עברית", CultureName = "he", IsoLanguageName = "heb", Rtl = true },
            new XfLanguage { Language = "Arabic", NativeLanguage = "عربى", CultureName = "ar", IsoLanguageName = "ara", Rtl = true },
            new XfLanguage { Language = "Romanian", NativeLanguage = "Română", CultureName = "ro", IsoLanguageName = "rum", AltLanguageName = "ron" },
            new XfLanguage { Language = "German", NativeLanguage = "Deutsche", CultureName = "de", IsoLanguageName = "deu" },
            new XfLanguage { Language = "Polish", NativeLanguage = "Polski", CultureName = "pl", IsoLanguageName = "pol" },
            new XfLanguage { Language = "Spanish", NativeLanguage = "Español", CultureName = "es", IsoLanguageName = "spa" },
            new XfLanguage { Language = "Dutch", NativeLanguage = "Nederlands", CultureName = "nl", IsoLanguageName = "dut", AltLanguageName = "nld" },
            new XfLanguage { Language = "Turkish", NativeLanguage = "Türk", CultureName = "tr", IsoLanguageName = "tur" },
            new XfLanguage { Language = "Chinese", NativeLanguage = "中文", CultureName = "zh-TW", IsoLanguageName = "chi", AltLanguageName = "zho" },
            new XfLanguage { Language = "Japanese", NativeLanguage = "日本", CultureName = "ja", IsoLanguageName = "jpn" }
        };


        /// <summary>
        /// Null when the stored culture name matches no entry.
        /// </summary>
        public static XfLanguage CurrentLanguage => Languages.FirstOrDefault(
            language => language.CultureName.Equals(Features.Settings.Models.Settings.Instance.CultureInfoName));

        /// <summary>
        /// Null-safe: returns null when no language matches the settings.
        /// </summary>
        public static string CurrentLangNameEnglish() => CurrentLanguage?.Language;

        static class MyStrings
        {
            public static string IsCurrentLanguage => Resources.AppResources.LanguagePage_CurrentLanguage;
        }

        /// <summary>
        /// Appends the localized current-language note on a new line; a null Language becomes an
        /// empty string.
        /// </summary>
        public virtual string AccessibilityName
            => IsCurrentLanguage ?
            $"{Language}{Environment.NewLine}{MyStrings.IsCurrentLanguage}" : Language ?? "";

        /// <summary>
        /// Returns false when the settings culture name matches no entry, because
        /// CurrentLanguage is then null.
        /// </summary>
        public virtual bool IsCurrentLanguage => CurrentLanguage?.CultureName.Equals(CultureName) ?? false;
    }
}
