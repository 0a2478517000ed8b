using Humanizer;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Features.Notifications.Services;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.MonkeyCache;
using EvleVik.MonkeyCache.FileStore;
using EvleVik.Resources;
using EvleVik.ViewModels;
using EvleVik.ViewModels.BaseViewModels;
using Microsoft.AppCenter.Crashes;
using Shiny;
using SH.Shared;
using SH.Shared.Transit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppMenuViewModel = EvleVik.ViewModels.AppMenuViewModel;

namespace EvleVik.Features.Settings.ViewModels
{
    public class SettingsViewModel : AppBaseViewModel
    {
        private readonly XfPickerItemsSource _textSizeValues = EnumExtension.GetPickerItemsSource<TextSize>();
        private readonly XfPickerItemsSource _unitOfMeasureValues = EnumExtension.GetPickerItemsSource<UnitOfMeasure>();

        private readonly XfPickerItemsSource _appThemeValues = new XfPickerItemsSource
            {
                new KeyValuePair<string, object>(AppResources.AppTheme_Unspecified, OSAppTheme.Unspecified),
                new KeyValuePair<string, object>(AppResources.AppTheme_Dark, OSAppTheme.Dark),
                new KeyValuePair<string, object>(AppResources.AppTheme_Light, OSAppTheme.Light)
            };

        private readonly XfPickerItemsSource _geolocationAccuracyValues = new XfPickerItemsSource
            {
                new KeyValuePair<string, object>(AppResources.SettingsPage_GpsAccuracyMedium, GeolocationAccuracy.Medium),
                new KeyValuePair<string, object>(AppResources.SettingsPage_GpsAccuracyHigh, GeolocationAccuracy.High),
                new KeyValuePair<string, object>(AppResources.SettingsPage_GpsAccuracyBest, GeolocationAccuracy.Best)
            };

        private readonly XfObservablePickerItemsSource _ttsLocaleValues = new XfObservablePickerItemsSource();

        public virtual XfPickerItemsSource TextSizeValues => _textSizeValues;
        public virtual XfPickerItemsSource UnitOfMeasureValues => _unitOfMeasureValues;
        public virtual XfPickerItemsSource AppThemeValues => _appThemeValues;
        public virtual XfPickerItemsSource GeolocationAccuracyValues => _geolocationAccuracyValues;
        public virtual XfObservablePickerItemsSource TtsLocaleValues => _ttsLocaleValues;

        private bool _playAudioOnPhone;

        public virtual bool PlayAudioOnPhone
        {
            get => _playAudioOnPhone; set
            {
                // Skipping equal values avoids raising PropertyChanged while the switches are
                // loaded in OnNavigatedTo.
                if (_playAudioOnPhone == value)
                {
                    return;
                }

                SetProperty(ref _playAudioOnPhone, value);
            }
        }

        private bool _playAudioOnDevice;

        public virtual bool PlayAudioOnDevice
        {
            get => _playAudioOnDevice; set
            {
                if (_playAudioOnDevice == value)
                {
                    return;
                }

                SetProperty(ref _playAudioOnDevice, value);
            }
        }

        private object _ttsLocale;

        public virtual object TtsLocale
        {
            get => _ttsLocale;
            set
            {
                if (Equals(_ttsLocale, value))
                {
                    return;
                }

                SetProperty(ref _ttsLocale, value);
            }
        }

        public virtual DelegateCommand OpenLanguagePageCommand { get; }
        public virtual DelegateCommand<XfLanguage> SetLanguageCommand { get; }
        public virtual DelegateCommand PlayTextToSpeechSampleCommand { get; }
        public virtual DelegateCommand ClearNotificationHistoryCommand { get; }
        public virtual DelegateCommand EmptyBarrelCommand { get; }

        public virtual XfLanguage CurrentLanguage => XfLanguage.CurrentLanguage;

        /// <summary>
        /// The transit switch is shown for any TransitButton value other than Hidden.
        /// </summary>
        public virtual bool IsTransitSwitchVisible => AppSettings.Instance.TransitButton != TransitButton.Hidden;

        public SettingsViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService, AppMenuViewModel.CommandId.Settings)
        {
            OpenLanguagePageCommand = new DelegateCommand(async () => await NavigationService.NavigateAsync("LanguagePage", transitionType: TransitionType.SlideFromRight));
            SetLanguageCommand = new DelegateCommand<XfLanguage>(ExecuteSetLanguageCommand);
            PlayTextToSpeechSampleCommand = new DelegateCommand(ExecutePlayTextToSpeechSampleCommand);
            ClearNotificationHistoryCommand = new DelegateCommand(ExecuteClearNotificationHistoryCommand);
            EmptyBarrelCommand = new DelegateCommand(ExecuteEmptyBarrelCommand);
            // Settings outlives this view model, so the handler is removed in Destroy to stop it
            // being called after the page is gone.
            Settings.PropertyChanged += OnSettingsPropertyChanged;
        }

        public override void Destroy()
        {
            Settings.PropertyChanged -= OnSettingsPropertyChanged;
            base.Destroy();
        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Theme changes are applied to the running application as soon as the setting changes,
            // not when leaving the page.
            if (e.PropertyName.Equals(nameof(Settings.AppTheme)))
            {
                ((Application)Application.Current).UserAppTheme = Settings.UserAppTheme;
            }
        }

        private async void ExecuteSetLanguageCommand(XfLanguage language)
        {
            // Picking the language already in use does nothing and shows no prompt.
            if (!LocaleService.CurrentCultureInfo.Name.Equals(language.CultureName) && await PageDialogService.DisplayAlertAsync("Change to " + language.NativeLanguage, "Would you like to change PELVONO language to " + language.Language + "?", "Yes", "No"))
            {
                Settings.CultureInfoName = language.CultureName;
                // The culture is persisted before the message is sent, so listeners that reload
                // preferences see the new value.
                Settings.SetToPreferences();
                MessagingCenter.Send<object, string>(this, "AppCultureChanged", language.CultureName);

                RaisePropertyChanged(nameof(CurrentLanguage));
                foreach (var localeteItem in XfLanguage.Languages)
                {
                    localeteItem.ForcePropertyChanged(nameof(XfLanguage.CultureName));
                }

                // Navigating back to the settings page rebuilds it, so text from AppResources is
                // shown in the new culture.
                await NavigationService.NavigateAsync("../../../HomePage/SettingsPage", transitionType: TransitionType.None);
            }
        }

        private void ExecutePlayTextToSpeechSampleCommand()
        {
            // A TtsLocale of 0 is not a Locale, so the cast yields null and the platform default
            // voice is used.
            var options = new SpeechOptions
            {
                Locale = TtsLocale as Locale
            };

            // Runs off the calling thread so the command returns at once; the second sentence
            // starts only after the first finishes.
            Task.Run(async () =>
            {
                await TextToSpeech.SpeakAsync("This is an example of speech sentence", options);
                await TextToSpeech.SpeakAsync(AppResources.SettingsPage_TtsSample, options);
            });
        }

        private async void ExecuteClearNotificationHistoryCommand()
        {
            var buttons = new List<IActionSheetButton>();
            int[] daysBeforeArr = { 1, 7, 30 };
            
            for (var i = 0; i < daysBeforeArr.Length; i++)
            {
                int days = daysBeforeArr[i];
                // The loop value is copied into a local, so each button's callback keeps its own
                // day count (1, 7 or 30).
                var b = ActionSheetButton.CreateButton(days == 1 ? "Last day" : $"Last {days} days", async () => await RunNotificationJobAsync(days));
                buttons.Add(b);
            }

            // Zero days is passed to the same clear call as the other buttons, as the "All
            // history" choice.
            var allHistoryButton = ActionSheetButton.CreateButton("All history", async () => await RunNotificationJobAsync(0));
            buttons.Add(allHistoryButton);
            // Null selects the notification job instead of clearing the log.
            var checkForMessagesButton = ActionSheetButton.CreateButton("Check for Messages", async () => await RunNotificationJobAsync(null));
            buttons.Add(checkForMessagesButton);

            buttons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
            await DisplayActionSheetAsync("Clear Notification History", buttons.ToArray());
        }

        private async void ExecuteEmptyBarrelCommand()
        {
            // Expired entries are removed first, so the size and count below describe only active
            // items.
            Barrel.Current.EmptyExpired();
            var barrelSize = Barrel.Current.GetBarrelSize(CacheState.Active).Bytes();
            var count = Barrel.Current.GetKeys(CacheState.Active).Count();
            var msg = new System.Text.StringBuilder();
            // The epsilon check treats a zero byte size as empty; otherwise the message reads like
            // "Cache size: 2 KB. 3 items." through Humanizer's ByteSize and ToQuantity.
            msg.AppendLine((count == 0) && (barrelSize.Bytes < double.Epsilon) ? "Cache is empty." :
                "Cache size: " + barrelSize.ToString("#") + ". " + "item".ToQuantity(count) + ".");
            msg.AppendLine();
            msg.Append("Are you sure you want to delete all cached items?");
            bool result = await PageDialogService.DisplayAlertAsync("Clear Cache", msg.ToString(), "Yes", "No");
            if (result)
            {
                // Removes active entries too, not just expired ones; the prompt above must be
                // confirmed first.
                Barrel.Current.EmptyAll();
                ToastService.ShortAlert("Cache data cleared successfully", false);
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            switch (Settings.PelvoNoAudioPlayingMethod)
            {
                case PelvoNoAudioPlayingMethod.Yes:
                    PlayAudioOnPhone = true;
                    PlayAudioOnDevice = true;
                    break;
                case PelvoNoAudioPlayingMethod.Only:
                    PlayAudioOnPhone = false;
                    PlayAudioOnDevice = true;
                    break;
                case PelvoNoAudioPlayingMethod.No:
                    PlayAudioOnPhone = true;
                    PlayAudioOnDevice = false;
                    break;
            }

            try
            {
                // Locales are read before either list item is added, so a failure leaves the list
                // unchanged and falls back to the default voice below.
                var locales = (await TextToSpeech.GetLocalesAsync()).ToArray();
                TtsLocaleValues.Clear();
                TtsLocaleValues.AddItem(AppResources.SettingsPage_SystemDefaultLanguage, 0);
                TtsLocaleValues.AddRange(locales.Select(locale => new KeyValuePair<string, object>(locale.Name, locale)));
                // A saved locale is matched on its Language code alone, so when several voices
                // share a language the first one returned by the platform is selected.
                var selectedLocale = Settings.TtsLocale != null ? locales.FirstOrDefault(locale => locale.Language.Equals(Settings.TtsLocale)) : null;
                // Zero stands for the system default voice added first to the picker list; because
                // it is not a Locale, OnNavigatedFrom saves it as null and the sample plays with a
                // null locale.
                TtsLocale = selectedLocale ?? (object)0;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                TtsLocale = 0;
            }
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            if (PlayAudioOnPhone)
            {
                // Phone on maps to Yes with the device, otherwise No; OnNavigatedTo reverses these
                // three values into the two switches.
                Settings.PelvoNoAudioPlayingMethod = PlayAudioOnDevice ? PelvoNoAudioPlayingMethod.Yes : PelvoNoAudioPlayingMethod.No;
            }
            else if (PlayAudioOnDevice)
            {
                Settings.PelvoNoAudioPlayingMethod = PlayAudioOnPhone ? PelvoNoAudioPlayingMethod.Yes : PelvoNoAudioPlayingMethod.Only;
            }
            else
            {
                // With both switches off the stored value is No, which OnNavigatedTo shows as
                // phone on and device off.
                Settings.PelvoNoAudioPlayingMethod = PelvoNoAudioPlayingMethod.No;
            }

            // Only the language code is stored, not the voice itself; on the next visit the choice
            // resolves to the first locale with that language.
            Settings.TtsLocale = TtsLocale is Locale locale
                ? locale.Language
                : (string)null;

            Settings.SetToPreferences();
        }

        private async Task RunNotificationJobAsync(int? days)
        {
            try
            {
                // Resolved on each run from the Shiny container rather than injected in the
                // constructor.
                var notificationService = ShinyHost.Resolve<INotificationService>();
                if (days.HasValue)
                {
                    await notificationService.ClearNotificationsLog(days.Value);
                }
                else
                {
                    await notificationService.RunNotificationJob();
                }
            }
            catch (Exception ex)
            {
                // Errors from clearing or the job are handled here, because the action sheet
                // callbacks do not observe them.
                HandleLongTaskException(ex, true);
            }
        }

        private bool IsCurrentTtsLocale(Locale locale) => locale.Language.Equals(Settings.TtsLocale);
    }
}
