using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Prism;
using Prism.Ioc;
using Prism.DryIoc;
using Humanizer;
using Humanizer.Configuration;
using Humanizer.DateTimeHumanizeStrategy;
using EvleVik.MonkeyCache.FileStore;
using EvleVik.Models.Dto;
using EvleVik.Features.Admin.ViewModels;
using EvleVik.Features.Admin.Views;
using EvleVik.Features.Cluster.ViewModels;
using EvleVik.Features.Cluster.Views;
using EvleVik.Features.FarDevices.ViewModels;
using EvleVik.Features.FarDevices.Views;
using EvleVik.Features.Favorites.ViewModels;
using EvleVik.Features.Favorites.Views;
using EvleVik.Features.Home.ViewModels;
using EvleVik.Features.Home.Views;
using EvleVik.Features.LightRail.Demo.ViewModels;
using EvleVik.Features.LightRail.Demo.Views;
using EvleVik.Features.LightRail.Services;
using EvleVik.Features.LightRail.ViewModels;
using EvleVik.Features.LightRail.Views;
using EvleVik.Features.Maps.Services;
using EvleVik.Features.Maps.ViewModels;
using EvleVik.Features.Maps.Views;
using EvleVik.Features.NearDevices.ViewModels;
using EvleVik.Features.NearDevices.Views;
using EvleVik.Features.Rss.ViewModels;
using EvleVik.Features.Rss.Views;
using EvleVik.Features.Settings.Models;
using EvleVik.Features.Settings.ViewModels;
using EvleVik.Features.Settings.Views;
using EvleVik.Features.Technician.Services;
using EvleVik.Features.Technician.ViewModels;
using EvleVik.Features.Technician.Views;
using EvleVik.Features.Transit.Services;
using EvleVik.Features.Transit.ViewModels;
using EvleVik.Features.Transit.ViewModels.NearbyStations;
using EvleVik.Features.Transit.Views;
using EvleVik.Features.Transit.Views.NearbyStations;
using EvleVik.Controls;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.ViewModels;
using EvleVik.Views;
using EvleVik.Views.PasswordViews;
using EvleVik.BLE;
using EvleVik.BLE.Logger;
using EvleVik.Helpers.Net;
using EvleVik.Services;
using EvleVik.Services.Common;
using SH.Shared;
using SH.Shared.Dto;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Prism.Plugin.Popups;
using Prism.Navigation;

namespace EvleVik
{
	public partial class App
	{
		/// <summary>
		/// Only valid after Prism has created the application; resolving earlier would fail since
		/// Application.Current would not be a PrismApplicationBase.
		/// </summary>
		public static IContainerProvider ContainerProvider => ((PrismApplicationBase)Application.Current).Container;

		public static string NavigationPage => "TransitionNavigationPage";

		public static readonly DateTime AppStartupTime = DateTime.Now;

        /// <summary>
        /// Wall clock based, so it jumps if the device clock is changed while running.
        /// </summary>
        public static TimeSpan UpTime => DateTime.Now.Subtract(AppStartupTime);
        public static readonly ServiceReq AppServiceReq = new ServiceReq();

        private static IHttpLogger HttpLogger => ContainerProvider.Resolve<IHttpLogger>();
        
        private ServiceLogDto _pendingAppLinkRequestLog;
        
        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        internal static void UpdateDeviceLoggingLevel()
        {
            // Only a request the server has identified (Id set, non-empty Guid) is worth saving;
            // otherwise the next start would log a shutdown with no owner.
            if (AppServiceReq.Id.HasValue && AppServiceReq.Guid != Guid.Empty)
            {
                // b/c clock time may have changed (e.g. driver fixed shuttle clock)
                AppServiceReq.Tag = ServiceLogDto.FormattedElapsedTime(AppStartupTime);
                PreferencesHelper<ServiceReq>.SetToPreferences(AppServiceReq);
            }
        }

        #region Initialization
        protected override async void OnInitialized()
        {
            Device.SetFlags(new string[] { });
            InitializeComponent();
            VersionTracking.Track();

            // The cache location is keyed by ApplicationId, so it must be set before
            // Barrel.Current is first used on the next line.
            MonkeyCache.FileStore.Barrel.ApplicationId = "pelvono";
            
            // Cleanup expired item on every app launch. 
            Barrel.Current.EmptyExpired();
            try
            {
              // A stored culture or theme value that fails to apply is reported and skipped, so
              // startup goes on with the defaults.
              LocaleService.SetCurrentCultureInfo(Settings.Instance.CultureInfoName);
              Application.Current.UserAppTheme = Settings.Instance.UserAppTheme;
            }
            catch (Exception e)
            {
              Crashes.TrackError(e);
            }

            // Precision 1 means only the largest time unit is shown, e.g. one hour and 40 minutes
            // reads as "an hour ago".
            Configurator.DateTimeHumanizeStrategy = new PrecisionDateTimeHumanizeStrategy(1);
            Configurator.DateTimeOffsetHumanizeStrategy = new PrecisionDateTimeOffsetHumanizeStrategy(1);

            try
            {
                // Faulted tasks nobody awaited are only traced, not left to end the process.
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                  {
                      Trace.WriteLine(e.Exception);
                  };
                // The absolute path replaces the whole stack, so HomePage is always the root
                // inside the transition navigation page.
                await NavigationService.NavigateAsync($"/{NavigationPage}/HomePage");
            }
            catch (Exception e1)
            {
                Trace.WriteLine(e1);
            }
        }


        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegisterLoggingTypes(containerRegistry);

            // Services
            containerRegistry.RegisterSingleton(typeof(IScanner), typeof(Scanner));
            containerRegistry.RegisterSingleton(typeof(IBleLogger), typeof(BleLogger));
            containerRegistry.RegisterSingleton(typeof(IShService), typeof(ShService));
            containerRegistry.RegisterSingleton(typeof(ITechnicianService), typeof(TechnicianService));
            containerRegistry.RegisterSingleton(typeof(IHttpLogger), typeof(HttpLogger));
            containerRegistry.RegisterSingleton(typeof(IGpsService), typeof(GpsService));
            containerRegistry.RegisterSingleton(typeof(ITransitService), typeof(TransitService));
            containerRegistry.RegisterSingleton(typeof(IDriverConsoleService), typeof(DriverConsoleService));
            containerRegistry.RegisterSingleton(typeof(ILightRailService), typeof(LightRailService));

            containerRegistry.RegisterPopupNavigationService();
            containerRegistry.RegisterForNavigation<NavigationPage>();

            containerRegistry.RegisterForNavigation<TransitionNavigationPage>();

            // Navigating Pages
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsViewModel>();
            // LanguagePage shares SettingsViewModel with SettingsPage; each page still gets its
            // own view model instance unless that type is registered otherwise.
            containerRegistry.RegisterForNavigation<LanguagePage, SettingsViewModel>();
            containerRegistry.RegisterForNavigation<InformationPage, InformationViewModel>();
            containerRegistry.RegisterForNavigation<AccountPage, AccountViewModel>();
            containerRegistry.RegisterForNavigation<AppMenuPage, AppMenuViewModel>();
            containerRegistry.RegisterForNavigation<HomePage, HomeViewModel>();
            containerRegistry.RegisterForNavigation<DeviceMenuPage, DeviceMenuViewModel>();
            containerRegistry.RegisterForNavigation<CompassPage, CompassViewModel>();
            containerRegistry.RegisterForNavigation<PasswordPage, PasswordViewModel>();
            containerRegistry.RegisterForNavigation<DevicesTabbedPage>();
            containerRegistry.RegisterForNavigation<FarDevicesPage, FarDevicesViewModel>();
            containerRegistry.RegisterForNavigation<NearDevicesPage, NearDevicesViewModel>();
            containerRegistry.RegisterForNavigation<NearDevicesPrefPopup, NearDevicesPrefViewModel>();
            containerRegistry.RegisterForNavigation<FarDevicesPrefPage, FarDevicesPrefViewModel>();
            containerRegistry.RegisterForNavigation<PasswordPopup, PasswordViewModel>();
            containerRegistry.RegisterForNavigation<AppConfigPopup, AppConfigViewModel>();
            containerRegistry.RegisterForNavigation<PrivacyPolicyPage, PrivacyPolicyViewModel>();
            containerRegistry.RegisterForNavigation<ClusterPage, ClusterViewModel>();
            containerRegistry.RegisterForNavigation<DebugPage, DebugPageViewModel>();

            // Technician Pages
            containerRegistry.RegisterForNavigation<TechnicianMenuPage, TechnicianMenuViewModel>();
            containerRegistry.RegisterForNavigation<DevicePropertiesPage, DevicePropertiesViewModel>();
            containerRegistry.RegisterForNavigation<ButtonPropertiesPage, ButtonPropertiesViewModel>();
            containerRegistry.RegisterForNavigation<PoiPropertiesPage, PoiPropertiesViewModel>();
            containerRegistry.RegisterForNavigation<UseGpsPopup, UseGpsViewModel>();
            containerRegistry.RegisterForNavigation<AdvancedPropertiesPopup, AdvancedPropertiesViewModel>();
            containerRegistry.RegisterForNavigation<LightRailSettingsPopup, LightRailSettingsViewModel>();
            containerRegistry.RegisterForNavigation<BleLogPopup, BleLogViewModel>();
            containerRegistry.RegisterForNavigation<ProximityCalcPage, ProximityCalcViewModel>();
            containerRegistry.RegisterForNavigation<BleCalibrationPage, BleCalibrationViewModel>();
            containerRegistry.RegisterForNavigation<FakeGpsPopup, FakeGpsViewModel>();
            containerRegistry.RegisterForNavigation<PromptPopup, PromptViewModel>();

            // Transit
            containerRegistry.RegisterForNavigation<StationsTabbedPage>();
            containerRegistry.RegisterForNavigation<NearbyStationsPage, NearbyStationsViewModel>();
            containerRegistry.RegisterForNavigation<NearbyStationsPrefPage, NearbyStationsPrefViewModel>();
            containerRegistry.RegisterForNavigation<FavoritesStationsPage, FavoritesStationsViewModel>();
            containerRegistry.RegisterForNavigation<NextArrivalsPage, NextArrivalsViewModel>();
            containerRegistry.RegisterForNavigation<DriverConsolePage, DriverConsoleViewModel>();

            // RSS
            containerRegistry.RegisterForNavigation<RssFeedPage, RssFeedViewModel>();
            containerRegistry.RegisterForNavigation<RssPostPage, RssPostViewModel>();

            // Light Rail Demo
            containerRegistry.RegisterForNavigation<LightRailMenuPage, LightRailMenuViewModel>();
            containerRegistry.RegisterForNavigation<LightRailPrefPage, LightRailPrefViewModel>();
            containerRegistry.RegisterForNavigation<StationListPage, StationListViewModel>();
            containerRegistry.RegisterForNavigation<StationPage, StationViewModel>();
            containerRegistry.RegisterForNavigation<TrainPage, TrainViewModel>();

            // Light Rail
            containerRegistry.RegisterForNavigation<Sh300Page, Sh300ViewModel>();
            containerRegistry.RegisterForNavigation<LightRailRoutePage, LightRailRouteViewModel>();
            containerRegistry.RegisterForNavigation<LightRailStopPage, LightRailStopViewModel>();
            containerRegistry.RegisterForNavigation<LightRailDestinationPage, LightRailDestinationViewModel>();

            // Map
            containerRegistry.RegisterForNavigation<AroundMeTabbedPage>();
            containerRegistry.RegisterForNavigation<FavoriteLocationsPage, FavoriteLocationsViewModel>();
            containerRegistry.RegisterForNavigation<FavoriteLocationEditPage, FavoriteLocationEditViewModel>();
            containerRegistry.RegisterForNavigation<MapPage, MapViewModel>();
            containerRegistry.RegisterForNavigation<DirectionsRequestPage, DirectionsRequestViewModel>();
        }
        private static void RegisterLoggingTypes(IContainerRegistry containerRegistry)
        {
        }
        private static void StartAppCenter()
        {
            // Resolved here rather than injected because this static method runs from OnStart,
            // after the container is built.
            var logger = ContainerProvider.Resolve<IBleLogger>();
            logger?.Init();
            // The attachment is built when a crash report is sent, so it holds the BLE log of the
            // session that crashed; an empty log still yields a text so the attachment is never
            // blank.
            Crashes.GetErrorAttachments = report =>
            {
                var log = logger?.ReadLastSessionLog();
                if (string.IsNullOrEmpty(log)) log = "BLE log is empty";
                return new[] { ErrorAttachmentLog.AttachmentWithText(log, "ble_log.txt") };
            };
            
            // Development App Secret
            AppCenter.Start(
              "android={ANDROID_APP_SECRET};ios={IOS_APP_SECRET};",
              typeof(Analytics),
              typeof(Crashes));
        }

#region Application Lifecycle
        protected override async void OnStart()
        {
            base.OnStart();
            // AppCenter is started before the later steps so that failures in them can be reported
            // through Crashes.
            StartAppCenter();
            // The first read loads the stored config and starts its refresh from the server.
            _ = AppConfig.Instance;

            var service = ContainerProvider.Resolve<IShService>();
            try
            {
                // The entry saved by UpdateDeviceLoggingLevel during the previous run holds that
                // run's elapsed time in Tag; it is reported as that run's shutdown, then cleared
                // so the same run is not reported again on the next start.
                var lastServiceReq = PreferencesHelper<ServiceReq>.GetFromPreferences();
                if (lastServiceReq != null && lastServiceReq.Tag != null)
                {
                    HttpLogger.Log(new ServiceLogDto
                    {
                        ServiceReqId = lastServiceReq.Id,
                        ServiceReqGuid = lastServiceReq.Guid,
                        EventId = "AppShutdown",
                        EventTimeSpan = lastServiceReq.Tag.ToString()
                    });
                }
                PreferencesHelper<ServiceReq>.SetToPreferences(null);

                // Each sleep and resume refreshes the saved elapsed time, so the value read on the
                // next start is from the last time the app went to the background.
                MessagingCenter.Subscribe<object>(this, "AppSleep", _ => UpdateDeviceLoggingLevel());
                MessagingCenter.Subscribe<object>(this, "AppResume", _ => UpdateDeviceLoggingLevel());
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1);
            }

            try
            {
                var appMessage = await service.GetAppMessage(AppServiceReq);
                // A deep link that arrived before the service request had an Id and Guid was
                // parked in _pendingAppLinkRequestLog; once GetAppMessage has run and the request
                // is no longer empty, it is stamped with them and sent once, then cleared so it is
                // not logged twice.
                if (!AppServiceReq.IsEmpty() && _pendingAppLinkRequestLog != null)
                {
                    _pendingAppLinkRequestLog.ServiceReqId = AppServiceReq.Id;
                    _pendingAppLinkRequestLog.ServiceReqGuid = AppServiceReq.Guid;
                    HttpLogger.Log(_pendingAppLinkRequestLog);
                    _pendingAppLinkRequestLog = null;
                }

                if (appMessage != null)
                {
                    // ReadTime is the client when the message was saved in Settings.LastReadMessage
                    var showAppMessage = false;
                    var lastRead = AppMessage.LastRead;
                    // A message never read, or one whose Id differs from the last read one, is
                    // always shown, whatever its Frequency.
                    if (lastRead == null || !string.Equals(lastRead.Id, appMessage.Id))
                    {
                        showAppMessage = true;
                    }
                    else if (appMessage.Frequency == -1) // If user has read message and it is a service message the don't display it.
                    {
                        showAppMessage = false;
                    }
                    else
                    {
                        // Same message already read: Frequency 0 or no recorded ReadTime always
                        // shows it again; otherwise it shows only once Frequency minutes have
                        // passed since ReadTime. E.g. Frequency 60 read 45 minutes ago stays
                        // hidden, read 61 minutes ago shows.
                        showAppMessage = lastRead.ReadTime != null && appMessage.Frequency != 0
                            ? DateTime.Now.Subtract(lastRead.ReadTime.Value) >= TimeSpan.FromMinutes(appMessage.Frequency)
                            : true;
                    }
                    if (showAppMessage) MessagingCenter.Send<object, AppMessage>(this, "AppMessage", appMessage);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            if (Settings.Instance.KeepScreenOn)
            {
                // The display setting in force before the app forced it on is kept so OnSleep can
                // put it back; null means nothing to restore.
                _keepScreenOn = DeviceDisplay.KeepScreenOn;
                DeviceDisplay.KeepScreenOn = true;
            }
        }
#endregion        
        protected override void OnSleep()
        {
            base.OnSleep();

            // Restores the screen setting only if this app changed it, and clears the saved value
            // so a later sleep without a resume does not restore it again.
            if (_keepScreenOn.HasValue)
            {
                DeviceDisplay.KeepScreenOn = _keepScreenOn.Value;
                _keepScreenOn = null;
            }

            MessagingCenter.Send<object>(this, "AppSleep");
        }

        private bool? _keepScreenOn;

        protected override void OnResume()
        {
            base.OnResume();

            if (Settings.Instance.KeepScreenOn)
            {
                _keepScreenOn = DeviceDisplay.KeepScreenOn;
                DeviceDisplay.KeepScreenOn = true;
            }

            MessagingCenter.Send<object>(this, "AppResume");
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            var logDto = new ServiceLogDto
            {
                EventId = "DeepLinking",
                EventData = uri.ToString(),
                EventTimeSpan = ServiceLogDto.FormattedElapsedTime(AppStartupTime),
                Result = 1
            };
            // With no service request yet the log cannot be tied to a run, so it is held until
            // OnStart fills AppServiceReq; a second link before then replaces the held one.
            if (AppServiceReq.IsEmpty())
            {
                _pendingAppLinkRequestLog = logDto;
            }
            else
            {
                logDto.ServiceReqId = AppServiceReq.Id;
                logDto.ServiceReqGuid = AppServiceReq.Guid;
                HttpLogger.Log(logDto);
            }

            // Eg. a link to /app/directions?destination=<address>
            // Launches directions page with destination pre-entered
            if (uri.Host.EndsWith("pelvonoapi.example", StringComparison.OrdinalIgnoreCase) && uri.Segments.Length == 3 &&
                uri.Segments[0].Equals("/") && uri.Segments[1].Equals("app/", StringComparison.OrdinalIgnoreCase) &&
                uri.Segments[2].Equals("directions", StringComparison.OrdinalIgnoreCase))
            {
                // Gets the destination of the link
                NameValueCollection query = !string.IsNullOrEmpty(uri.Query)
                    ? System.Web.HttpUtility.ParseQueryString(uri.Query)
                    : new NameValueCollection();
                var parameters = new NavigationParameters();
                try
                {
                    // Geocode the destination
                    var destination = query.AllKeys.Contains("destination")
                        ? await GoogleApiHelper.QueryAddressGeocode(query["destination"])
                        : null;
                    // Adds the destination as parameter if found
                    if (destination != null)
                    {
                        parameters.Add("Destination",
                            new Xamarin.Essentials.Location(destination.Latitude, destination.Longitude));
                        if (query.AllKeys.Contains("name"))
                        {
                            parameters.Add("DestinationLabel", query["name"]);
                        }

                        var origin = query.AllKeys.Contains("origin")
                            ? await GoogleApiHelper.QueryAddressGeocode(query["origin"])
                            : null;
                        if (origin != null)
                        {
                            parameters.Add("Origin", new Xamarin.Essentials.Location(origin.Latitude, origin.Longitude));
                        }
                    }
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
                
                // Navigates to MapPage after an App-Link request
                await NavigationService.NavigateAsync($"/{NavigationPage}/HomePage/MapPage", parameters);
            }

            // base has to be invoked at the last, not to skip any section of this method
            base.OnAppLinkRequestReceived(uri);
        }

        #endregion
    }
}
