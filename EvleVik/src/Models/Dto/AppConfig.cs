/*
 * Holds the app's server-provided configuration as a singleton created on first use. On first
 * access it is restored from a JSON preference and at once refreshed in the background from
 * IShService. It refreshes again whenever a HttpRequestHeadersChanged message arrives. A refresh
 * copies the fetched values into the existing instance. SetToPreferences then saves the whole
 * object and pushes its BLE, settings and information sections into their own stores and
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Humanizer;
using Newtonsoft.Json;
using Prism.Ioc;
using Prism.Mvvm;
using Admin.Shared.Extensions;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models.Dto;
using EvleVik.Services;
using SH.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Models.Dto
{
    public class AppConfig : BindableBase
    {
        /// <summary>
        /// Lazy's default thread-safe mode means GetFromPreferences, with its refresh and message
        /// subscription, runs once per process.
        /// </summary>
        private static readonly Lazy<AppConfig> Lazy = new Lazy<AppConfig>(GetFromPreferences);

        private List<Tuple<string, string>> _appAdmins = new List<Tuple<string, string>>();           
        private List<string> _betaTesters = new List<string>();
        private readonly List<string> _gpsMonitoredDevices = new List<string>();

        private DateTime? _dateTime;
        private BleConfig? _rssiAnalyzerConfig;
        private AppSettings _appSettings;
        private AppInformation _appInformation;

        private bool _refreshInProgress;

        public virtual DateTime? DateTime
        {
            get => _dateTime;
            set => _dateTime = value;
        }

        public virtual List<Tuple<string, string>> AppAdmins
        {
            get => _appAdmins;
            set => _appAdmins = value;
        }

        public virtual List<string> BetaTesters
        {
            get => _betaTesters;
            set => _betaTesters = value;
        }

        
        public static string ComputeHash(string str)
        {
            return str.ComputeHash();
        }

        public static AppConfig Instance => Lazy.Value;

        public virtual BleConfig? RssiAnalyzerConfig
        {
            get => _rssiAnalyzerConfig;
            set
            {
                if (Equals(_rssiAnalyzerConfig, value))
                {
                    return;
                }

                SetProperty(ref _rssiAnalyzerConfig, value);
            }
        }

        public virtual AppSettings AppSettings
        {
            get => _appSettings;
            set
            {
                if (Equals(_appSettings, value))
                {
                    return;
                }

                SetProperty(ref _appSettings, value);
            }
        }

        public virtual AppInformation AppInformation
        {
            get => _appInformation;
            set
            {
                if (Equals(_appInformation, value))
                {
                    return;
                }

                SetProperty(ref _appInformation, value);
            }
        }

        /// <summary>
        /// Not serialized, so a stored copy never restores a busy flag; GetFromPreferences also
        /// resets it.
        /// </summary>
        [JsonIgnore]
        public virtual bool RefreshInProgress
        {
            get => _refreshInProgress;
            set
            {
                if (_refreshInProgress == value)
                {
                    return;
                }

                SetProperty(ref _refreshInProgress, value);
            }
        }

        /// <summary>
        /// Returns at once; the fetch runs on the thread pool, and a failure is only logged,
        /// leaving the current values and the stored copy untouched.
        /// </summary>
        public virtual void BeginRefresh()
        {
            if (RefreshInProgress)
            {
                return;
            }

            Task.Run(async () =>
            {
                RefreshInProgress = true;
                try
                {
                    var appConfig = await App.ContainerProvider.Resolve<IShService>().GetAppConfigAsync();

                    Console.WriteLine($@"AppConfigAsync: {appConfig.DateTime}");

                    // Copying into this object rather than replacing it keeps every holder of
                    // Instance, and its bindings, on the same object.
                    this.CopyPropertiesFrom(appConfig);
                    SetToPreferences();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"AppConfigAsync: {e}");
                    // ignored
                }
                finally
                {
                    RefreshInProgress = false;
                }
            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// When nothing usable is stored or parsing throws, a default instance is used; either way
        /// a refresh starts before Instance is returned.
        /// </summary>
        private static AppConfig GetFromPreferences()
        {
            AppConfig? appConfig = null;
            try
            {
                var json = Preferences.Get(nameof(AppConfig), string.Empty);
                appConfig = JsonConvert.DeserializeObject<AppConfig>(json);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            appConfig ??= new AppConfig();

            appConfig.RefreshInProgress = false;
            appConfig.BeginRefresh();
            // appConfig is the subscriber, so each header change starts another refresh; requests
            // that arrive while one is marked in progress are dropped by BeginRefresh.
            MessagingCenter.Subscribe<object>(appConfig, "HttpRequestHeadersChanged", (sender) => { appConfig.BeginRefresh(); });
            return appConfig;
        }


        /// <summary>
        /// Must run after new values are copied in, since it both saves the JSON and passes
        /// sections on to BleConfig.Instance and AppSettings.Instance.
        /// </summary>
        public virtual AppConfig SetToPreferences()
        {
            var json = JsonConvert.SerializeObject(this);
            Preferences.Set(nameof(AppConfig),
                json);
            
            RssiAnalyzerConfig?.SetToPreferences();            
            BleConfig.Instance.CopyPropertiesFrom(RssiAnalyzerConfig);

            // A section the server left out keeps the stored one.
            if (AppSettings != null)
            {
                PreferencesHelper<AppSettings>.SetToPreferences(AppSettings);
                AppSettings.Instance.CopyPropertiesFrom(AppSettings);
            }

            // AppInformation is only saved, not copied into a shared instance.
            if (AppInformation != null) PreferencesHelper<AppInformation>.SetToPreferences(AppInformation);

            return this;
        }
    }
}
