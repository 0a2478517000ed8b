/*
 * Base view model for pages that react to the current ShDevice: it starts BLE scanning when a page
 * appears and listens to device property changes only between OnNavigatedTo and OnNavigatedFrom. A
 * change of Identifier leads to an optional vibration. Once the device record is resolved, audio
 * auto-play and CallHear auto-connect run, each throttled per identifier by its own static
 * time-stamped history. BLE commands go through SendCommandToBle, which can put a chain of beeps
 * in front of a PelvoNo button command. Results come back through CommandSentCallback, which
 * updates stored CallHear passwords and writes HTTP logs. The class also opens the dialer,
 * browser, external apps and maps, asking the user first when accessibility confirmation is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using EvleVik.BLE;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Commands.CallHear;
using EvleVik.BLE.Commands.PelvoNo;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Logger;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.Net;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.Resources;
using EvleVik.Services;
using SH.Shared;
using SH.Shared.Dto;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.ViewModels.BaseViewModels
{
    /// <summary>
    /// Subclasses customise behaviour by overriding the virtual hooks, such as
    /// OnShDevicePropertyChanged, AlwaysAutoPlayAudio and CommandSentCallback.
    /// </summary>
    public class ShBaseViewModel : BaseViewModel
    {
        protected const string DefaultTitle = "PelvoNo";

        /// <summary>
        /// Disposed in OnNavigatedFrom; the null-conditional call allows pages that never create
        /// it.
        /// </summary>
        protected CancellationTokenSource FACancellationTokenSource;

        #region Services
        /// <summary>
        /// These static services are resolved once, when the type is first used, so
        /// App.ContainerProvider must be ready before any page view model of this kind is touched.
        /// </summary>
        protected static IShService ShService { get; } = App.ContainerProvider.Resolve<IShService>();
        protected static IBleLogger Logger { get; } = App.ContainerProvider.Resolve<IBleLogger>();
        protected static IHttpLogger HttpLogger { get; } = App.ContainerProvider.Resolve<IHttpLogger>();
        #endregion

        #region Scanner

        /// <summary>
        /// Unlike the static services, the scanner is resolved for each view model instance.
        /// </summary>
        private readonly IScanner _scanner = App.ContainerProvider.Resolve<IScanner>();
        public virtual IScanner Scanner => _scanner;
        #endregion

        /// <summary>
        /// Re-evaluated on every read, so it follows a culture change made through LocaleService.
        /// </summary>
        public static FlowDirection VisualElementFlowDirection =>
            LocaleService.CurrentCultureInfo.TextInfo.IsRightToLeft
                ? FlowDirection.RightToLeft
                : FlowDirection.LeftToRight;

        public static TextAlignment LabelTextAlignment =>
            LocaleService.CurrentCultureInfo.TextInfo.IsRightToLeft
                ? TextAlignment.End
                : TextAlignment.Start;

        public virtual Settings Settings => Settings.Instance;

        /// <summary>
        /// Fixed at false: every AudioPlayer.Stop branch it guards is skipped, and auto-play queues
        /// a URL behind audio that is already playing.
        /// </summary>
        private bool InterruptPlayingAudio => false;

        public ShBaseViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
        }

        protected virtual void Log(string description)
        {
            Logger?.Log(BleLogContext.ShViewModel, ShDevice.Current.BleDevice, description);
        }

        /// <summary>
        /// Declared async void, so the try/catch below is the only place its errors are seen; they
        /// surface as a toast and are not rethrown.
        /// </summary>
        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();

            try
            {
                // start scanning if scanner is not yet started
                if (Scanner.HasStartedScanningBefore == false || Scanner.StartIsRequired())
                {
                    // Unknown, Resetting, Unsupported and PoweredOff skip scanning silently;
                    // Unauthorized and PoweredOn both try to start it. Any other value throws, and
                    // the catch turns that into a toast.
                    switch (Scanner.BleStatus)
                    {
                        case Plugin.BluetoothLE.AdapterStatus.Unknown:
                        case Plugin.BluetoothLE.AdapterStatus.Resetting:
                        case Plugin.BluetoothLE.AdapterStatus.Unsupported:
                        case Plugin.BluetoothLE.AdapterStatus.PoweredOff:
                            // no message
                            break;
                        case Plugin.BluetoothLE.AdapterStatus.Unauthorized:
                        case Plugin.BluetoothLE.AdapterStatus.PoweredOn:
                            await Scanner.StartScanning();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception e)
            {
                ToastService.LongAlert(e.ToString());
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Leaving the page disposes the cancellation source, which stops token-driven work
            // started by this page.
            FACancellationTokenSource?.SafeDispose();

            // This pairs with the subscription in OnNavigatedTo. Without it, ShDevice.Current
            // would keep the page alive, and a return visit would add a second handler.
            ShDevice.Current.PropertyChanged -= ShDevice_PropertyChanged;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            ShDevice.Current.PropertyChanged += ShDevice_PropertyChanged;
        }

        private void ShDevice_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A null name is skipped here, so overrides of OnShDevicePropertyChanged never receive
            // null.
            if (args.PropertyName == null)
                return;

            OnShDevicePropertyChanged(args.PropertyName);
        }

        protected virtual void OnShDevicePropertyChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(ShDevice.Identifier):
                    OnShDeviceChanged();
                    break;
                // The auto-play and auto-connect steps run only when the device record has been
                // resolved, not when the identifier first changes.
                case nameof(ShDevice.DeviceDtoResolved):
                    if (InterruptPlayingAudio)
                    {
                        AudioPlayer.Stop();
                    }

                    DoAutoPlayAudio();
                    DoAutoConnect();
                    break;
            }
        }

        protected virtual void OnShDeviceChanged()
        {
            if (InterruptPlayingAudio)
            {
                AudioPlayer.Stop();
            }

            DoVibrate();
        }

        /// <summary>
        /// A cancelled task is treated as a normal outcome: nothing is tracked and no toast is
        /// shown. Any other exception is reported to App Center when trackError is true, then shown
        /// as "TypeName: message".
        /// </summary>
        protected virtual void HandleLongTaskException(Exception exception, bool trackError = true)
        {
            if (exception is TaskCanceledException)
            {
                return;
            }

            if (trackError)
            {
                Crashes.TrackError(exception);
            }

            ToastService.LongAlert($"{exception.GetType().Name}: {exception.Message}");
        }

        protected virtual void HandleCrash(Exception exception) => HandleLongTaskException(exception);

        /// <summary>
        /// Unlike HandleLongTaskException, this always reports, even for cancellations, and it
        /// shows a dialog with a Close button instead of a toast.
        /// </summary>
        protected virtual Task HandleExceptionAsync(Exception exception)
        {
            Crashes.TrackError(exception);
            return DisplayAlertAsync(exception.GetType().Name, exception.Message, "Close");
        }

        protected virtual void DoVibrate()
        {
            // No vibration when the setting is off or when there is no current identifier, for
            // example after the device is cleared.
            if (!Settings.Instance.VibrationNotification || string.IsNullOrEmpty(ShDevice.Current.Identifier))
            {
                return;
            }

            VibrationHelper.TryVibrate();
        }

        #region AutoPlayAudio

        /// <summary>
        /// Newest entries sit at index 0, and the list is capped at 64 by AddToHistory. Being
        /// static, the history is shared by all view models, so leaving a page doesn't reset the
        /// throttle.
        /// </summary>
        protected static readonly List<KeyValuePair<string, DateTime>> AutoPlayAudioHistory =
            new List<KeyValuePair<string, DateTime>>();

        protected static readonly List<KeyValuePair<string, DateTime>> AutoConnectHistory =
            new List<KeyValuePair<string, DateTime>>();

        /// <summary>
        /// Override to return true to play audio even when the AutoPlayAudio setting is off.
        /// </summary>
        protected virtual bool AlwaysAutoPlayAudio()
        {
            return false;
        }

        protected virtual void DoAutoPlayAudio()
        {
            // Auto-play needs three things: a resolved record; the setting, the override or an
            // emergency flag; and either a PelvoNo device or a record with at least one button.
            bool autoPlay = ShDevice.Current.DeviceDtoResolved &&
                            (Settings.Instance.AutoPlayAudio || AlwaysAutoPlayAudio() ||
                             ShDevice.Current.DeviceDto?.DevEmergency == true) &&
                            (ShDevice.Current.BleDevice is PelvoNo ||
                             ShDevice.Current.DeviceDto?.Buttons.Any() == true);

            if (!autoPlay)
            {
                Log($"{ShDevice.Current.Identifier} - auto play audio: {false}");
                return;
            }

            // Example: with AutoPlayPause = 10 and an entry for this identifier written 4 s ago, 4
            // < 10, so the call stops here and no PelvoNo button command is sent either.
            if (FindInRecentHistory(AutoPlayAudioHistory))
            {
                Log($"{ShDevice.Current.Identifier} - auto play audio: {false}. audio played recently");
                return;
            }

            Log($"{ShDevice.Current.Identifier} - auto play audio: {true}...");

            // The history is written before the audio lookup, so a device with no audio file is
            // still throttled for the pause period.
            AddToHistory(AutoPlayAudioHistory);

            var audioResource = ShDevice.Current.DeviceDto?.FindAudioResourceByIndex(1, XfLanguage.CurrentLangNameEnglish());
            bool playAudio = audioResource != null && !audioResource.IsEmpty();

            if (!playAudio)
            {
                Log($"{ShDevice.Current.Identifier} - no audio file set.");
            }
            else
            {
                if (ShDevice.Current.BleDevice is PelvoNo)
                {
                    // For PelvoNo, the audio setting decides whether the phone plays: with method
                    // Only it stays silent, and the playAudio flag passed to the button command
                    // below reflects that.
                    playAudio = Settings.Instance.PelvoNoAudioPlayingMethod != PelvoNoAudioPlayingMethod.Only;
                }

                if (playAudio)
                {
                    // The resource is played now when nothing is playing or when it has no URL
                    // (text-to-speech); otherwise its URL waits in the player's queue.
                    if (InterruptPlayingAudio || AudioPlayer.IsPlaying() == false || !audioResource!.HasUrl)
                    {
                        PlayAudioResource(audioResource!);
                    }
                    else
                    {
                        AudioPlayer.AddUrlToQueue(audioResource.Url);
                    }

                    // PelvoNo is left out here because its button command below is logged through
                    // CommandSentCallback instead.
                    if (ShDevice.Current.BleDevice is not PelvoNo)
                    {
                        LogCommand("[AudioPlay]", true, "auto-play");
                    }
                }
            }

            // Once past the checks above, a PelvoNo always gets a Button1 command, even when no
            // audio file was found.
            if (ShDevice.Current.BleDevice is PelvoNo pelvoNo)
            {
                SendButtonCommandToPelvoNo(pelvoNo, playAudio, ButtonCommand.Button.Button1, autoPlay: true);
            }
        }

        protected virtual void DoAutoConnect()
        {
            // Auto-connect applies only to a CallHear that has a password and AutoConnect enabled.
            // It has its own history, so it is throttled apart from audio.
            if (ShDevice.Current.BleDevice is not CallHear {HasPassword: true, AutoConnect: true})
            {
                return;
            }

            if (FindInRecentHistory(AutoConnectHistory))
            {
                return;
            }

            AddToHistory(AutoConnectHistory);

            // Button2 is sent with autoPlay true, so a successful result is logged with the
            // "auto-play" event data.
            var bleCommand = ShDevice.Current.BleDevice.NewButtonCommand(ButtonCommand.Button.Button2);

            SendCommandToBle(bleCommand, autoPlay: true);
        }

        /// <summary>
        /// Only entries for the current identifier count. A match older than AutoPlayPause seconds
        /// is ignored rather than removed; the cap in AddToHistory does the pruning.
        /// </summary>
        private static bool FindInRecentHistory(IEnumerable<KeyValuePair<string, DateTime>> history)
        {
            foreach (var item in history)
            {
                if (item.Key.Equals(ShDevice.Current.Identifier))
                {
                    if (DateTime.Now.Subtract(item.Value) < TimeSpan.FromSeconds(AppSettings.Instance.AutoPlayPause))
                    {
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// When a 65th entry is inserted at the front, the oldest one at the end is dropped.
        /// </summary>
        private static void AddToHistory(IList<KeyValuePair<string, DateTime>> history)
        {
            history.Insert(0, new KeyValuePair<string, DateTime>(ShDevice.Current.Identifier, DateTime.Now));
            while (history.Count > 64)
            {
                history.RemoveAt(history.Count - 1);
            }
        }
        #endregion

        protected virtual void SendButtonCommandToPelvoNo(PelvoNo pelvoNo, bool audioPlayed, ButtonCommand.Button buttonId, bool autoPlay)
        {
            // True only when audio was played on the phone and the method is No. In that case a
            // NullButtonCommand replaces the real button command, and it is dropped entirely when
            // no beeps are configured.
            bool noAudioPlaying =
                audioPlayed && Settings.Instance.PelvoNoAudioPlayingMethod == PelvoNoAudioPlayingMethod.No;

            if (noAudioPlaying && AppSettings.Instance.NumOfPelvoNoBeeps == 0)
            {
                Trace.WriteLine("Not playing auto audio in PelvoNo ");
                return;
            }

            var buttonCommand =
                noAudioPlaying ? new NullButtonCommand(pelvoNo, buttonId) : pelvoNo.NewButtonCommand(buttonId);

            SendCommandToBle(buttonCommand, autoPlay);
        }

        public virtual void SendCommandToBle(IBleCommand bleCommand, bool autoPlay)
        {
            if (bleCommand == null)
                return;

            var theBleCommand = bleCommand;

            // The chain is built only for button commands aimed at a PelvoNo. Example:
            // NumOfPelvoNoBeeps = 3 gives a first beep; --n yields 2 and 1, which add two more,
            // and 0 stops. The result is Beep, Beep, Beep, then the original command. With 1, only
            // one beep goes in front.
            if (bleCommand is ButtonCommand && bleCommand.BleDevice is PelvoNo pelvoNo)
            {
                var numOfPelvoNoBeeps = AppSettings.Instance.NumOfPelvoNoBeeps;
                if (numOfPelvoNoBeeps > 0)
                {
                    bleCommand = new BeepCommand(pelvoNo);

                    var todoListItem = bleCommand;
                    while (--numOfPelvoNoBeeps > 0)
                    {
                        todoListItem.NextCommand = new BeepCommand(pelvoNo);
                        todoListItem = todoListItem.NextCommand;
                    }

                    todoListItem.NextCommand = theBleCommand;
                }
            }

            try
            {
                // Sending starts at the head of the chain. theBleCommand keeps the caller's
                // command, so the callback can tell it apart from the beeps put in front of it.
                // Exceptions thrown by Send are written to the console only.
                bleCommand.Send((command, result) => CommandSentCallback(command, result, theBleCommand, autoPlay));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        protected virtual void CommandSentCallback(BleCommand command, bool result, IBleCommand theBleCommand, bool autoPlay)
        {
            if (result)
            {
                // A successful command refreshes the device's grace period. A failure always shows
                // a toast, while a success shows one only when the command is Verbose.
                ShDevice.Current.RefreshGracePeriodOnButtonPressed();

                if (command.Verbose)
                    ToastService.LongAlert("Command executed");
            }
            else
            {
                ToastService.LongAlert("Command failed");
            }


            if (command is CallHearCommand callHearCommand)
            {
                if (result)
                {
                    var callHear = callHearCommand.CallHear;

                    if (callHearCommand is ResetPasswords)
                    {
                        // After a successful reset, the local password becomes the default PIN.
                        // The stored entry is changed only if one already exists, and it keeps its
                        // unlocked flag, defaulting to false.
                        callHear.Password = CallHear.DefaultPin;
                        var passwordManager = new PasswordManager();
                        if (string.IsNullOrEmpty(passwordManager.Get(callHear.Identifier, out var unlocked)) == false)
                        {
                            passwordManager.Set(callHear.Identifier, callHear.Password, unlocked ?? false);
                        }
                    }
                }
                LogCallHearCommand(callHearCommand, result);
            }

            // Only the callback for the caller's own command is logged, not the callback for a
            // beep put in front of it.
            if (command == theBleCommand)
            {
                string eventLogData = autoPlay ? "auto-play" : null;

                LogBleCommand(theBleCommand, result, eventLogData);
            }
        }

        public virtual void LogBleCommand(IBleCommand bleCommand, bool result, string? eventLogData = null)
        {
            // A result for a device that is no longer current is not logged, because the log entry
            // would be filed under the current device's service request.
            if (ShDevice.Current.Identifier.Equals(bleCommand.BleDevice.Identifier))
            {
                LogCommand(bleCommand.DisplayName, result, eventLogData);
            }
        }

        protected virtual void LogCommand(string command, bool result, string? eventLogData = null)
        {
            // Each entry is tied to the current device's service request, with the time elapsed
            // since activation; success is stored as 1 and failure as 0.
            HttpLogger.Log(new ServiceLogDto()
            {
                ServiceReqId = ShDevice.Current.ServiceReq.Id,
                ServiceReqGuid = ShDevice.Current.ServiceReq.Guid,

                EventId = command,
                EventData = eventLogData ?? string.Empty,
                EventTimeSpan = ServiceLogDto.FormattedElapsedTime(ShDevice.Current.ActivationTime),

                Result = result ? 1 : 0
            });
        }

        protected virtual void LogCallHearCommand(CallHearCommand callHearCommand, bool result)
        {
            if (!result)
            {
                return;
            }

            ServiceReqDto.ServiceApiDto? serviceApiDto = null;
            // Only password enable/disable, reset and change are mapped. Any other CallHear
            // command leaves serviceApiDto null, and nothing is logged.
            switch (callHearCommand)
            {
                case EnablePassword enablePassword:
                    serviceApiDto = enablePassword.Enabled
                        ? ServiceReqDto.ServiceApiDto.TCallHearEnablePwd
                        : ServiceReqDto.ServiceApiDto.TCallHearDisablePwd;
                    break;
                case ResetPasswords:
                    serviceApiDto = ServiceReqDto.ServiceApiDto.TCallHearResetPwd;
                    break;
                case ChangePassword:
                    // The new password stays off the request log.
                    serviceApiDto = ServiceReqDto.ServiceApiDto.TCallHearChangePwd;
                    break;
            }

            if (serviceApiDto != null)
            {
                HttpLogger.Log(new ServiceReqDto()
                {
                    ServiceApi = serviceApiDto.Value,
                    DevIdentity = callHearCommand.CallHear.Identifier,
                    UserName = Account.Instance.FullName,
                    ParamS = string.Empty
                });
            }
        }

        public virtual async void PlayAudioResource(AudioResource audioResource)
        {
            // When offline, the toast is only a warning; playback from the URL is still attempted.
            if (HttpService.HasInternetAccess == false && audioResource.HasUrl)
            {
                ToastService.LongAlert(NoInternetAccessException.NoInternetAccessMessage);
            }

            // A URL takes precedence over text-to-speech. A resource with neither does nothing.
            if (audioResource.HasUrl)
            {
                AudioPlayer.TryPlayFromUrl(audioResource.Url);
            }
            else if (audioResource.HasTts)
            {
                await TextToSpeechHelper.SpeakAsync(audioResource.Tts);
            }
        }

        protected virtual async Task<bool> ExecuteCommand_Dial(ShDeviceDto? deviceDto)
        {
            string? thePhone = deviceDto?.ThePhone;

            if (string.IsNullOrWhiteSpace(thePhone))
            {
                ToastService.ShortAlert("Phone number was not set.");
                return false;
            }

            bool result;

            try
            {
                // With accessibility true, the user is asked before leaving the app. A declined
                // prompt also returns normally, so it is counted and logged as true here.
                await OpenPhoneDialer(thePhone, accessibility: true);
                result = true;
            }
            catch (Exception)
            {
                ToastService.LongAlert(AppResources.Dictonary_SomethingWentWrong);
                result = false;
            }

            // The phone number itself is sent as the event data of the log entry.
            LogCommand("[Dial]", result, thePhone);

            return result;
        }

        protected virtual async Task<bool> ExecuteCommand_Browse(ShDeviceDto deviceDto)
        {
            string? theWebSite = deviceDto?.TheWebSite;

            if (string.IsNullOrWhiteSpace(theWebSite))
            {
                ToastService.ShortAlert("Website was not set.");
                return false;
            }

            bool result;
            try
            {
                await Browser.OpenAsync(theWebSite);
                result = true;
            }
            catch (Exception)
            {
                ToastService.LongAlert(AppResources.Dictonary_SomethingWentWrong);
                result = false;
            }


            LogCommand("[Browse]", result, theWebSite);
            return result;
        }

        protected virtual async Task<bool> ExecuteCommand_OpenExternalApp(ShDeviceDto deviceDto)
        {
            string? externalApp = deviceDto?.ExternalAppUri;

            if (string.IsNullOrWhiteSpace(externalApp))
            {
                ToastService.ShortAlert("External application was not set.");
                return false;
            }

            bool result;
            try
            {
                // The Android package ID and iOS query scheme are passed with their store URLs.
                // The result comes from OpenExternalApp; only an exception forces it to false.
                result = await OpenExternalApp(deviceDto.AppAndroidPackageId,
                    deviceDto.AppIosQueryScheme,
                    deviceDto.AppGooglePlayUrl,
                    deviceDto.AppAppleStoreUrl);
            }
            catch (Exception)
            {
                ToastService.LongAlert(AppResources.Dictonary_SomethingWentWrong);
                result = false;
            }

            // Logged as "AppName.uri", whether or not the app was opened.
            LogCommand("[App]", result, $"{deviceDto?.AppName}.{externalApp}");
            return result;
        }

        /// <summary>
        /// using the map app
        /// Android:
        /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/navigation/maps-and-directions/
        /// iOS:
        /// https://devblogs.microsoft.com/xamarin/xamarin-essentials-phone-dialer-and-maps/
        /// </summary>
        public virtual async void OpenMap(string description, Location location, bool accessibility)
        {
            // A null location does nothing: no prompt and no map.
            if (location != null)
            {
                if (accessibility && await ConfirmLeaveApp(AppResources.LeaveApp_ToMapApp) == false)
                {
                    return;
                }

                await MapHelper.Open(description, location);
            }
        }

        /// <summary>
        /// calling via default phone app
        /// https://developer.android.com/guide/components/intents-common
        /// </summary>
        public virtual async Task OpenPhoneDialer(string phoneNumber, bool accessibility)
        {
            if (String.IsNullOrWhiteSpace(phoneNumber))
                return;

            try
            {
                if (accessibility && await ConfirmLeaveApp(AppResources.LeaveApp_ToPhoneDialer) == false)
                {
                    return;
                }

                PhoneDialer.Open(phoneNumber);
            }
            catch (ArgumentNullException e)
            {
                // Each failure is rethrown wrapped in a plain Exception, and callers such as
                // ExecuteCommand_Dial turn it into a generic toast.
                throw new Exception("Phone number is null or white space", e);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                Crashes.TrackError(fnsEx, new Dictionary<string, string> { { nameof(PhoneDialer), phoneNumber } });
                throw new Exception("Phone Dialer is not supported on this device", fnsEx);
            }
            catch (Exception ex)
            {
                // Any other dialer failure gets a second try on Android through a tel: URI. On
                // other platforms, or if that try fails, the original dialer exception is tracked
                // and wrapped.
                var dialerException = ex;
                try
                {
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Launcher.OpenAsync(new Uri("tel:" + phoneNumber));
                    }
                    else
                    {
                        throw dialerException;
                    }
                }
                catch
                {
                    Crashes.TrackError(dialerException, new Dictionary<string, string> { { "phoneNumber", phoneNumber } });
                    throw new Exception("Phone Dialer error has occurred", dialerException);
                }
            }
        }

        /// <summary>
        /// Returns true only when the user presses the accept button.
        /// </summary>
        private async Task<bool> ConfirmLeaveApp(string message)
        {
            return await PageDialogService.DisplayAlertAsync(Translator.LeaveApp.Title, message,
                Translator.LeaveApp.AcceptButton, Translator.LeaveApp.CancelButton);
        }
    }
}
