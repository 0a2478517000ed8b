using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Essentials;

namespace EvleVik.Helpers.Multilingual
{
    public static class Translator
    {
        /// <summary>
        /// The resource base name is taken from the AppResources type so it follows that class if
        /// it moves.
        /// </summary>
        static readonly string ResourceId = typeof(Resources.AppResources).FullName;
        static readonly Lazy<ResourceManager> ResManager = new Lazy<ResourceManager>(() =>
            new ResourceManager(ResourceId, typeof(Translator).GetTypeInfo().Assembly));

        /// <summary>
        /// Performs translation of provided text and returns result, specific for current localization.
        /// </summary>
        public static string Translate(this string text, string defaultTranslation = null, CultureInfo cultureInfo = null)
        {
            // A null key yields an empty string rather than a lookup.
            if (text == null)
            {
                return string.Empty;
            }

            // An explicit culture overrides the app's current culture for this lookup only.
            var ci = cultureInfo ?? LocaleService.CurrentCultureInfo;
            var translation = ResManager.Value.GetString(text, ci);
            // When the key is missing, a non-blank default wins; otherwise the key itself is
            // returned, so a caller never receives null from a non-null key.
            if (translation == null)
            {
                if (!string.IsNullOrWhiteSpace(defaultTranslation))
                {
                    return defaultTranslation;
                }

                translation = text;
            }

            return translation;
        }

        /// <summary>
        /// These read the resource class directly, so they follow AppResources.Culture as set by
        /// LocaleService.
        /// </summary>
        public static string Yes => Resources.AppResources.Dictionary_Yes;
        public static string No => Resources.AppResources.Dictionary_No;
        /// <summary>
        /// Literal values are not localized and show the same text in every language.
        /// </summary>
        public static string BetaAlertTitle => "Beta Testing Program";
        public static string General => Resources.AppResources.Dictionary_General;

        public static string FindingYourLocation => Resources.AppResources.Dictionary_FindingYourLocation;
        public static string Now => Resources.AppResources.Time_Now;
        public static string Minutes => Resources.AppResources.Time_Minutes;
        public static string MoreDevices => Resources.AppResources.HomePage_MoreDevices;
        public static string NoDevicesAvailable => Resources.AppResources.HomePage_NoDevicesAvailable;
        public static string NearDevices => Resources.AppResources.MoreDevices_NearDevices;
        public static string FarDevices => Resources.AppResources.MoreDevices_FarDevices;
        public static string Direction => Resources.AppResources.FarDevices_Direction;
        public static string Meters => Resources.AppResources.UnitOfMeasure_Meters;
        public static string Km => "Km";
        public static string Yards => Resources.AppResources.UnitOfMeasure_Yards;
        public static string Miles => "miles";

        public static class LeaveApp
        {
            public static string Title => Resources.AppResources.LeaveApp_Title;
            public static string AcceptButton => Resources.AppResources.LeaveApp_AcceptButton;
            public static string CancelButton => Resources.AppResources.LeaveApp_CancelButton;
        }
    }
}
