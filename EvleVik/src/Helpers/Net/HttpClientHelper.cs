using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using SH.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Helpers.Net
{
    /// <summary>
    /// Adds the headers the server expects on every request: app version and build, phone and
    /// platform, language, country and install identity.
    /// </summary>
    public static class HttpClientHelper
    {
        private const string PhoneGuidKey = "PhoneGuid";
        private static readonly List<WeakReference<HttpClient>> Clients = new List<WeakReference<HttpClient>>();
        private static bool _subscribed;

        /// <summary>
        /// Created once per install and kept in preferences, so the server can tell installs apart
        /// even when the platform id is unknown.
        /// </summary>
        public static string PhoneGuid
        {
            get
            {
                var value = Preferences.Get(PhoneGuidKey, string.Empty);
                if (Guid.TryParse(value, out _))
                    return value;

                value = Guid.NewGuid().ToString();
                Preferences.Set(PhoneGuidKey, value);
                return value;
            }
        }

        /// <summary>
        /// The phone's region (ISO 3166 two letters), or empty when it has none (invariant "IV").
        /// </summary>
        public static string CountryCode
        {
            get
            {
                try
                {
                    var code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                    return code == "IV" ? string.Empty : code;
                }
                catch (Exception) { return string.Empty; }
            }
        }

        public static void SetDefaultRequestHeaders(HttpClient httpClient)
        {
            var headers = new Dictionary<string, Func<string>>
            {
                { ShRequestHeaders.CultureName, () => Settings.Instance.CultureInfoName },
                { ShRequestHeaders.PhoneLocale, () => LocaleService.InstalledUiCulture },
                { ShRequestHeaders.PhoneId, () => DependencyService.Get<IPhoneIdentifier>()?.Id },
                { ShRequestHeaders.PhoneGuid, () => PhoneGuid },
                { ShRequestHeaders.AppBuild, () => AppInfo.BuildString },
                { ShRequestHeaders.AppVersion, () => AppInfo.VersionString },
                { ShRequestHeaders.PhoneManufacturer, () => DeviceInfo.Manufacturer },
                { ShRequestHeaders.PhoneModel, () => DeviceInfo.Model },
                { ShRequestHeaders.PhonePlatform, () => DeviceInfo.Platform.ToString() },
                { ShRequestHeaders.PhonePlatformVersion, () => DeviceInfo.VersionString },
                { ShRequestHeaders.VersionTracking, () => ((int)AppVersionTracking.Value).ToString(CultureInfo.InvariantCulture) },
                { ShRequestHeaders.CountryCode, () => CountryCode },
                // Developers' and testers' requests are not counted in the notifications log.
                { ShRequestHeaders.NotificationsLogIgnoredHeader, () => Account.Instance.IsDeveloperOptionsEnabled.ToString() },
                { ShRequestHeaders.UserCountryCode, () => CountryCode },
            };

            foreach (var header in headers)
                SetHeader(httpClient, header.Key, header.Value);

            lock (Clients)
            {
                Clients.Add(new WeakReference<HttpClient>(httpClient));
                if (_subscribed) return;
                _subscribed = true;
            }

            // A language change updates the culture header of every client set up here, then tells
            // listeners (AppConfig) that the headers changed.
            MessagingCenter.Subscribe<object, string>(Clients, XfMessages.AppCultureChanged, (sender, cultureName) =>
            {
                lock (Clients)
                {
                    Clients.RemoveAll(reference => !reference.TryGetTarget(out _));
                    foreach (var reference in Clients)
                        if (reference.TryGetTarget(out var client))
                            SetHeader(client, ShRequestHeaders.CultureName, () => cultureName);
                }

                MessagingCenter.Send<object>(Clients, XfMessages.HttpRequestHeadersChanged);
            });
        }

        /// <summary>
        /// A value that cannot be read is sent as an empty header, so one failing source does not
        /// cost the others.
        /// </summary>
        private static void SetHeader(HttpClient httpClient, string name, Func<string> value)
        {
            string text;
            try
            {
                text = value() ?? string.Empty;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{name}: {ex.Message}");
                text = string.Empty;
            }

            httpClient.DefaultRequestHeaders.Remove(name);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation(name, text);
        }
    }
}
