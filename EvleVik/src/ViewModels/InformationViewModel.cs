using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using Xamarin.Essentials;
using static System.DateTime;

namespace EvleVik.ViewModels
{
    /// <summary>
    /// View model for the information screen: app, build and device details, plus commands to
    /// contact support, rate the app and unlock administrator mode.
    /// </summary>
    public class InformationViewModel : AppBaseViewModel
    {
        // App Data
        public virtual AppInformation AppInformation => _appInformation;
        public virtual string AppStoreUrl => AppInformation.AppStoreUrl;
        public virtual string AppVersionString => AppInfo.VersionString;
        public virtual string AppBuildString => AppInfo.BuildString;
        public virtual DateTime? AppBuildDateTime => _appBuildDateTime;

        // Device Data
        public virtual string DevicePlatformString => DeviceInfo.Platform.ToString();
        public virtual string DeviceVersionString => DeviceInfo.VersionString;
        public virtual double DisplayWidth => DeviceDisplay.MainDisplayInfo.Width;
        public virtual double DisplayHeight => DeviceDisplay.MainDisplayInfo.Height;
        public virtual string DeviceUiCulture => LocaleService.InstalledUiCulture;

        // Commands
        public virtual DelegateCommand BrowseCommand => _browseCommand;
        public virtual DelegateCommand EmailCommand => _emailCommand;
        public virtual DelegateCommand PhoneDialerCommand => _phoneDialerCommand;
        public virtual DelegateCommand RateAppCommand => _rateAppCommand;
        public virtual DelegateCommand EnableDeveloperOptionsCommand => _enableDeveloperOptionsCommand;

        // Private Fields
        private readonly DateTime? _appBuildDateTime = GetBuildDate();
        /// <summary>
        /// Read once when the view model is created, so preference changes made later are not seen
        /// by this instance.
        /// </summary>
        private readonly AppInformation _appInformation = PreferencesHelper<AppInformation>.GetFromPreferences();
        private readonly DelegateCommand _browseCommand;
        private readonly DelegateCommand _emailCommand;
        private readonly DelegateCommand _phoneDialerCommand;
        private readonly DelegateCommand _rateAppCommand;
        private readonly DelegateCommand _enableDeveloperOptionsCommand;

        private int _numberOfTaps;
        /// <summary>
        /// Null until the first tap, so the first tap always starts a new count of 1.
        /// </summary>
        private DateTime? _lastRecognizedTapTime;

        public InformationViewModel(INavigationService navigationService,
            IPageDialogService dialogService) : base(navigationService, dialogService,
            AppMenuViewModel.CommandId.Information)
        {
            _browseCommand = new DelegateCommand(async () =>
            {
                try
                {
                    var uriString = AppInformation.PelvoNoUrl;
                    await Browser.OpenAsync(Uri.IsWellFormedUriString(uriString, UriKind.Absolute)
                        ? new Uri(uriString)
                        : new Uri("http://" + uriString), BrowserLaunchMode.External);
                }
                catch (Exception ignore)
                {
                }
            });

            _emailCommand = new DelegateCommand(async () => await EmailMessageToPelvoNo());

            // Any exception from opening the dialer is swallowed so a missing or invalid phone
            // number does not crash the screen.
            _phoneDialerCommand = new DelegateCommand(async () =>
            {
                try
                {
                    await OpenPhoneDialer(AppInformation.PelvoNoPhone, true);
                }
                catch (Exception ignore)
                {
                }
            });

            _rateAppCommand = new DelegateCommand(ExecuteRateAppCommand);

            // The command reports it cannot execute once administrator mode is on; the predicate
            // is only re-evaluated when the command raises CanExecuteChanged.
            _enableDeveloperOptionsCommand = new DelegateCommand(ExecuteEnableDeveloperOptionsCommand,
                () => !Account.Instance.IsDeveloperOptionsEnabled);
        }

        /// <summary>
        /// Static so other screens can open the same support email; it reads AppInformation from
        /// preferences itself instead of using an instance field.
        /// </summary>
        public static async Task EmailMessageToPelvoNo()
        {
            try
            {
                var appInformation = PreferencesHelper<AppInformation>.GetFromPreferences();
                var emailTo = new List<string> {appInformation.PelvoNoEmail};

                var message = new EmailMessage
                {
                    Subject = "PelvoNo application",
                    To = emailTo,
                    Body = SupportEmailBody(4)
                };

                // The database file is attached only if it exists, so a fresh install still sends
                // the email without it.
                if (File.Exists(LiteDbHelper.DatabasePath))
                {
                    message.Attachments.Add(new EmailAttachment(LiteDbHelper.DatabasePath));
                }

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                // Email is not supported on this device
                ToastService.LongAlert("Email is not supported on this device.", false);
            }
            catch (Exception ex)
            {
                // Some other exception occurred
                ToastService.LongAlert("An Unexpected Error Occurred", false);
                Crashes.TrackError(ex);
            }
        }

        private async void ExecuteRateAppCommand()
        {
            if (string.IsNullOrWhiteSpace(AppStoreUrl))
                return;

            await BrowseAsync(AppStoreUrl, BrowserLaunchMode.External);
        }

        /// <summary>
        /// Counts taps spaced no more than one second apart; a longer gap restarts the count at 1.
        /// Taps 4 to 7 show a countdown (tap 5 shows "3 steps away") and tap 8 turns administrator
        /// mode on.
        /// </summary>
        private async void ExecuteEnableDeveloperOptionsCommand()
        {
            if (_lastRecognizedTapTime == null || (DateTime.Now.Subtract(_lastRecognizedTapTime.Value) >
                                                   TimeSpan.FromSeconds(1))) // 1 seconds
                _numberOfTaps = 1;
            else
                _numberOfTaps += 1;

            // Recorded on every tap, so the one-second window is measured from the previous tap,
            // not from the first tap.
            _lastRecognizedTapTime = DateTime.Now;

            if (_numberOfTaps >= 4)
            {
                if (_numberOfTaps < 8)
                {
                    ToastService.ShortAlert($"You are now {8 - _numberOfTaps} steps away from being administrator",
                        true);
                }
                else if (_numberOfTaps == 8)
                {
                    ToastService.LongAlert("Administrator mode has been turned on", true);

                    Account.Instance.IsDeveloperOptionsEnabled = true;
                    // Persisted before navigating so the setting survives even if navigation
                    // fails.
                    Account.Instance.SetToPreferences();

                    await NavigationService.NavigateAsync("../AccountPage");
                }
            }
        }

        /// <summary>
        /// With no time zone id the parsed build time is returned unchanged. A given id treats that
        /// time as UTC and converts it; an unknown id falls back to the unconverted value.
        /// </summary>
        public static DateTime? GetBuildDate(string timeZoneId = null)
        {
            var dt = GetBuildDate(Assembly.GetExecutingAssembly());
            if (!dt.HasValue || string.IsNullOrEmpty(timeZoneId))
                return dt;

            try
            {
                // setup the build date/time to display to what ever time the user setup
                return TimeZoneInfo.ConvertTimeFromUtc(dt.Value, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Failed to apply time zone id - return default time
                return dt;
            }
        }

        private static DateTime? GetBuildDate(Assembly assembly)
        {
            const string BuildVersionMetadataPrefix = "+build";

            var attribute =
                assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
            if (attribute?.InformationalVersion != null)
            {
                var value = attribute.InformationalVersion;
                var index = value.IndexOf(BuildVersionMetadataPrefix, StringComparison.Ordinal);
                // Requires at least one character before "+build", so a string that starts with it
                // is ignored.
                if (index > 0)
                {
                    value = value.Substring(index + BuildVersionMetadataPrefix.Length);
                    // The text after the prefix must be exactly 14 digits, e.g.
                    // "+build20240131153000" gives 31 Jan 2024 15:30:00; any trailing text makes
                    // parsing fail and the method returns null.
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out var result))
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The leading blank lines leave room for the user to type above the diagnostics. If
        /// reading a value throws, the lines already appended are still returned.
        /// </summary>
        public static string SupportEmailBody(int newLines)
        {
            var sb = new StringBuilder();

            while (newLines > 0)
            {
                sb.AppendLine();
                newLines--;
            }

            try
            {
                sb.AppendLine("Application Version: " + AppInfo.VersionString);
                sb.AppendLine("Application Build Number: " + AppInfo.BuildString);
                sb.AppendLine($"Build Date: {GetBuildDate()}");
                sb.AppendLine();
                sb.AppendLine("Device Manufacturer: " + DeviceInfo.Manufacturer);
                sb.AppendLine("Device Model: " + DeviceInfo.Model);
                sb.AppendLine($"Platform: {DeviceInfo.Platform}. Version: {DeviceInfo.VersionString}");
                sb.AppendLine();
                sb.AppendLine($"Current Culture: {CultureInfo.CurrentCulture}");
                sb.AppendLine("Installed UI Culture: " + LocaleService.InstalledUiCulture);
                sb.AppendLine("Application Language: " + Settings.Instance.CultureInfoName);
                sb.AppendLine($"Application Theme: {Xamarin.Forms.Application.Current.UserAppTheme}");
                sb.AppendLine($"Screen Resolution: {DeviceDisplay.MainDisplayInfo.Width}x{DeviceDisplay.MainDisplayInfo.Height}");
                sb.AppendLine();
                sb.AppendLine("Thank you for your cooperation");
                sb.AppendLine("PelvoNo support team.");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return sb.ToString();
        }
    }
}
