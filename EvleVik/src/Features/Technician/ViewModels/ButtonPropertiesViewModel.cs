using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;
using SH.Shared.Dto;
using SH.Shared.Dto.Enums;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Technician.ViewModels
{
    /// <summary>
    /// Edits one button of a field device: its descriptions, phone number and audio (file or spoken
    /// text with a language). It can play the audio back, save the button to the server or delete
    /// it. The button being edited comes from CommandIdParameter once DeviceDto is set.
    /// </summary>
    public class ButtonPropertiesViewModel : TechnicianBaseViewModel
    {
        
        private ShDeviceDataDto _deviceDataDtoDto;

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonPropertiesViewModel"/> class.
        /// </summary>
        /// <param name="navigationService"> The navigation service. </param>
        /// <param name="dialogService"> The page dialog service. </param>
        public ButtonPropertiesViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _deviceDataDtoDto = new ShDeviceDataDto();
            audioViewModel = new AudioResourceViewModel();
            appLauncherValues = EnumExtension.GetPickerItemsSource<AppLauncher>();
            wiFiEncryptionValues = EnumExtension.GetPickerItemsSource<WiFiEncryption>();
            
            playAudioUrlCommand = new DelegateCommand(PlayAudioUrl)
                .ObservesCanExecute(() => CanExecutePlayAudioUrlCommand);
            selectAudioResourceCommand = new DelegateCommand(SelectAudioResource)
                .ObservesCanExecute(() => IsNotBusy);
            pickLocalAudioFileCommand = new DelegateCommand(PickLocalAudioFile)
                .ObservesCanExecute(() => IsNotBusy);
            playLocalAudioFileCommand = new DelegateCommand(PlayLocalAudioFile)
                .ObservesCanExecute(() => IsNotBusy);
            speakLocalTtsCommand = new DelegateCommand(SpeakLocalTts)
                .ObservesCanExecute(() => IsNotBusy);
            acceptCommand = new DelegateCommand(ExecuteAcceptCommand)
                .ObservesCanExecute(() => CanExecuteAcceptCommand);
        }
        /// <summary>
        /// Handles the navigation to the button properties page.
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        /// <inheritdoc />
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // This boolean is used to explicitly prevent navigation "From" this vm to the Prompt, since we don't return
            // To the vm, this completing the backwards navigation out of the "PromptPopup" page.  If we are navigating from 
            // The "PromptPopup" page, parameters contain a declared item "NavigatedFrom".
            var navToPromptPopup = _navigateToPromptPopup;
            // Take the flag and clear it at once, so only the first navigation after
            // PromptTextToSpeech is affected and later ones run normally.
            _navigateToPromptPopup = false;
            // A "NavigatedFrom" parameter means this is the return from the prompt popup. Any
            // entered text replaces the current audio, so existing resources are cleared first.
            // The base handler is skipped so the page state is not reloaded over the edit.
            if (parameters.TryGetValue("NavigatedFrom", out string returnValue))
            {
                if (parameters.TryGetValue("Value", out string newValue))
                {
                    AudioViewModel.ClearAudioResources();
                    AudioViewModel.TextToSpeech = newValue;
                }               
                 return;
            }
            
            // The prompt popup was opened but came back without "NavigatedFrom", so the base
            // handler is skipped here too and the pending edit is kept.
            if (navToPromptPopup)
            {
                return;
            }
            
            base.OnNavigatedTo(parameters);

        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Stop playback when leaving so audio does not keep playing behind another page.
            AudioPlayer.Stop();
            
        }


        public override void Destroy()
        {
            base.Destroy();
            // The audio view model is owned by this instance, so it is destroyed along with it.
            AudioViewModel.Destroy();
        }

        /// <summary>
        /// Handles the tools command execution by asking whether the button should be deleted.
        /// </summary>
        protected override async void OnExecuteToolsCommand()
        {
            try
            {
                var result = await PageDialogService.DisplayAlertAsync("Delete Button", $"Are you sure you want to delete this button?", "Yes", "No");
                if (result)
                {
                    // An Id of 0 means the button was never stored, so there is nothing to delete
                    // on the server and the page only navigates back.
                    if (DeviceDataDto.Id != default(int))
                    {
                        IsBusy = true;
                        await TechnicianService.DeleteDeviceDataAsync(TechnicianSession, DeviceDataDto.Id);
                    }

                    await NavigationService.GoBackAsync();
                }
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                // IsBusy drives bound command state, so it is reset on the main thread even when
                // the await resumed elsewhere.
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            switch (args.PropertyName)
            {
                case nameof(DeviceDto):
                    if (DeviceDto == null)
                    {
                        DeviceDataDto = null;
                    }
                    else
                    {
                        // Only Button1 to Button3 map to a button index (1 to 3). Any other
                        // command id gives a record with no ButtonId.
                        int? buttonIndex = default(int?);
                        switch (CommandIdParameter)
                        {
                            case TechnicianBaseViewModel.CommandId.Button1:
                                buttonIndex = 1;
                                break;
                            case TechnicianBaseViewModel.CommandId.Button2:
                                buttonIndex = 2;
                                break;
                            case TechnicianBaseViewModel.CommandId.Button3:
                                buttonIndex = 3;
                                break;
                        }
  
                        if (buttonIndex == null)
                        {
                            DeviceDataDto = new ShDeviceDataDto()
                            {
                                DevdDeviceId = DeviceDto.DevId,
                                ButtonId = default(int?)
                            };
                            return;

                        }
                        // If the device has no button at this index yet, a new unsaved record (Id
                        // 0) is prefilled with the device id and index. Accepting it will then
                        // insert rather than patch.
                        ShDeviceDataDto dataDto = DeviceDto.FindButtonByIndex((int) buttonIndex);
                        this.DeviceDataDto = dataDto ?? new ShDeviceDataDto()
                        {
                            DevdDeviceId = DeviceDto.DevId,
                            ButtonId = (int) buttonIndex,
                        };


                    }      
                    break;
                
                case nameof(DeviceDataDto):
                    // A replaced record can change whether playback and accept are allowed.
                    RaisePropertyChanged(nameof(CanExecutePlayAudioUrlCommand));
                    RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                   
                    if (DeviceDataDto != null)
                    {   
                        // Observing the `DeviceDataDto` property fires each time there is a change in the Xml text entry
                        // Instead, observe the individual `ShortDescription` property.
                        DeviceDataDto.PropertyChanged += (sender, eventArgs) =>
                        {
                            if (eventArgs.PropertyName.Equals(nameof(DeviceDataDto.ShortDescription)))
                            {
                                RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
                            }                            
                        };
                    }
                    break;
                    
            }
        }

        protected  override void OnBusyChanged()
        {
            base.OnBusyChanged();
            // Both can-execute properties read IsBusy, so they must be re-raised whenever it
            // changes.
            RaisePropertyChanged(nameof(CanExecutePlayAudioUrlCommand));
            RaisePropertyChanged(nameof(CanExecuteAcceptCommand));
        }
        
              
        /// <summary>
        /// Updates the device with the new settings.
        /// </summary>
        private async void ExecuteAcceptCommand()
        {
            try
            {
                IsBusy = true;
                // Stop playback before uploading, and rewind the stream to its start: local
                // playback may have moved its position, and the upload would otherwise send only
                // the rest of the file.
                AudioPlayer.Stop();
                AudioViewModel.Stream?.Seek(0, System.IO.SeekOrigin.Begin);
                List<KeyValuePair<string, string>> keyValues = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(nameof(DeviceDataDto.DevdDeviceId), DeviceDataDto.DevdDeviceId.ToString()),
                    new KeyValuePair<string, string>(nameof(DeviceDataDto.ButtonId), DeviceDataDto.ButtonId == null ? string.Empty : DeviceDataDto.ButtonId.ToString()),
                    new KeyValuePair<string, string>(nameof(DeviceDataDto.ShortDescription), DeviceDataDto.ShortDescription),
                    new KeyValuePair<string, string>(nameof(DeviceDataDto.LongDescription), DeviceDataDto.LongDescription),
                    new KeyValuePair<string, string>(nameof(DeviceDataDto.Phone), DeviceDataDto.Phone),
                    new KeyValuePair<string, string>(nameof(ShDeviceDataAudioDto.DdaMessage), AudioViewModel.TextToSpeech),
                    new KeyValuePair<string, string>(nameof(ShDeviceDataAudioDto.LangNameEnglish), AudioViewModel.Language),
                }; 
                // An Id of 0 marks a record not yet on the server, so it is inserted; otherwise
                // the existing record is patched by Id.
                if (DeviceDataDto.Id == default(int))
                {
                   
                    await TechnicianService.InsertDeviceDataAsync(TechnicianSession, keyValues,  AudioViewModel.Stream, AudioViewModel.FileName);
                }
                else
                {
                    await TechnicianService.PatchDeviceDataAsync(TechnicianSession, DeviceDataDto.Id, keyValues, AudioViewModel.Stream, AudioViewModel.FileName);
                }
                // ChangesSaved and GoBack run only after the server call succeeds; on failure the
                // page stays open with the edits.
                ChangesSaved();
                GoBack();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }
        }


     
        /// <summary>
        /// Plays the audio url sound.
        /// </summary>
        private async void PlayAudioUrl()
        {
            // The method can be reached other than through the command, so the can-execute rule is
            // checked again here.
            if (!CanExecutePlayAudioUrlCommand)
            {
                return;
            }
            AudioPlayer.Stop();
            // With zero or one audio, only the default-language resource is played, with no
            // chooser. Nothing plays when that lookup returns null.
            if (DeviceDataDto.Audios.Count <= 1)
            {
                
                // only a single audio resource
                var audioRes = DeviceDataDto.AudioResource(ShDeviceDataDto.DefaultLanguageName);
                if (audioRes != null)
                {
                    PlayAudioResource(audioRes);
                }

            }
            else
            {
                // present user with options, ensure default language is selected
                List<IActionSheetButton> buttonList = new List<IActionSheetButton>();
                string defaultAudio = string.Empty;
                foreach (ShDeviceDataAudioDto audio in DeviceDataDto.Audios)
                {
                    string langName = audio.LangNameEnglish;
                    // Only the first audio in the default language gets the "(default)" label, so
                    // exactly one button can match defaultAudio in the sort.
                    if (ShDeviceDataDto.DefaultLanguageName.Equals(audio.LangNameEnglish) && string.IsNullOrEmpty(defaultAudio))
                    {
                        defaultAudio = audio.LangNameEnglish + " (default)";
                        langName = defaultAudio;
                    }

                    IActionSheetButton button = ActionSheetButton.CreateButton(langName, () =>
                    {
                        PlayAudioResource(new AudioResource()
                        {
                            Url = audio.DdaUrl,
                            Tts = audio.DdaMessage,
                        });
                    });
                    buttonList.Add(button);
                }

                // The default-language button sorts first, the rest by ordinal text. If no default
                // exists, defaultAudio stays empty and the order is ordinal only. Example:
                // "German", "English (default)", "French" gives "English (default)", "French",
                // "German".
                buttonList.Sort((button1, button2) =>
                {
                    if (button1.Text.Equals(defaultAudio))
                    {
                        return -1;
                    }

                    if (button2.Text.Equals(defaultAudio))
                    {
                        return 1;
                    }

                    return string.Compare(button1.Text, button2.Text, StringComparison.Ordinal);
                });

                // The cancel button is added after sorting so it always stays last.
                buttonList.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
                
                await DisplayActionSheetAsync($"Select Language", buttonList.ToArray());


            }
        }

        /// <summary>
        /// Presents the options to pick a new mp3 audio file, enter a text-to-speech message
        /// or clear the current audio resource.
        /// </summary>
        private async void SelectAudioResource()
        {
            List<IActionSheetButton> buttonList = new List<IActionSheetButton>();
            IActionSheetButton newAudioBtn = ActionSheetButton.CreateButton("Pick New Audio File (MP3)", () =>
            {
                PickLocalAudioFileCommand.Execute();
            });
            buttonList.Add(newAudioBtn);
            
            IActionSheetButton newTtsBtn = ActionSheetButton.CreateButton("Enter Text-to-Speech (TTS)", () =>
            {
                PromptTextToSpeech();
            });
            buttonList.Add(newTtsBtn);

            // "Clear" is offered only when there is audio to clear.
            if (AudioViewModel.HasAudioResource)
            {
                IActionSheetButton clearBtn = ActionSheetButton.CreateButton("Clear", () =>
                {
                    AudioViewModel.ClearAudioResources();
                });
                buttonList.Add(clearBtn);
            }
            buttonList.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
            
                
            await DisplayActionSheetAsync("Select a New Audio Resource", buttonList.ToArray());
        }

        private async void PromptTextToSpeech()
        {
            // Set before navigating so OnNavigatedTo can tell this trip to the prompt popup apart
            // from other navigation.
            _navigateToPromptPopup = true;
            INavigationParameters parameters = new NavigationParameters()
            {
                { "Title", "Enter Text-to-Speech" },
                { "Value", AudioViewModel.TextToSpeech },
                { "NavigatedFrom", GetType().Name }
            };

            var nav = await NavigationService.NavigateAsync("PromptPopup", parameters);
            
        }

        private async void PickLocalAudioFile()
        {

            try
            {
                await  AudioViewModel.PickAudioFile();
             
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        
        
        private void PlayLocalAudioFile()
        {

            try
            {
                // Stop server audio first so the two kinds of playback do not overlap.
                AudioPlayer.Stop();
                AudioViewModel.PlayAudioFile();
             
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        private void SpeakLocalTts()
        {

            try
            {
                AudioPlayer.Stop();
                AudioViewModel.SpeakTts();
             
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        #region -- Binding Properties --
        
        /// <summary>
        /// The device data dto.
        /// </summary>
        public virtual ShDeviceDataDto DeviceDataDto
        {
            get => _deviceDataDtoDto;
            set
            {
                // Skips replacing the record when it is equal to the current one, so dependent
                // properties are not re-raised for nothing.
                if (Equals(_deviceDataDtoDto, value))
                {
                    return;
                }

                SetProperty(ref _deviceDataDtoDto, value);
                OnPropertyChanged(nameof(CanExecutePlayAudioUrlCommand));
                OnPropertyChanged(nameof(CanExecuteAcceptCommand));
               
            }
        }
        
        public virtual bool CanExecutePlayAudioUrlCommand
        {
            get
            {
                // Playback needs at least one stored audio. A null record or a null Audios list
                // both count as none.
                return IsNotBusy && DeviceDataDto?.Audios != null && DeviceDataDto.Audios.Any();
            }
        }

        public virtual bool CanExecuteAcceptCommand
        {
            get
            {
                // No save while busy; this also blocks a second accept during an upload.
                if (IsBusy) 
                    return false;

                // A short description is the only required field for saving.
                return DeviceDataDto != null && !string.IsNullOrEmpty(DeviceDataDto.ShortDescription);

            }
        }
        private readonly AudioResourceViewModel audioViewModel;
        public virtual AudioResourceViewModel AudioViewModel => audioViewModel;

        private readonly DelegateCommand acceptCommand;
        public virtual DelegateCommand AcceptCommand => acceptCommand;

        private readonly DelegateCommand playAudioUrlCommand;
        public virtual DelegateCommand PlayAudioUrlCommand => playAudioUrlCommand;

        private readonly DelegateCommand selectAudioResourceCommand;
        public virtual DelegateCommand SelectAudioResourceCommand => selectAudioResourceCommand;
        
        private readonly DelegateCommand pickLocalAudioFileCommand;
        public virtual DelegateCommand PickLocalAudioFileCommand => pickLocalAudioFileCommand;
        
        private readonly DelegateCommand playLocalAudioFileCommand;
        public virtual DelegateCommand PlayLocalAudioFileCommand => playLocalAudioFileCommand;
        
        private readonly DelegateCommand speakLocalTtsCommand;
        public virtual DelegateCommand SpeakLocalTtsCommand => speakLocalTtsCommand;
        
       
        /// <summary>
        /// The AppLauncherValues property.
        /// </summary>
        private readonly EvleVik.Models.XfPickerItemsSource appLauncherValues;
        public virtual EvleVik.Models.XfPickerItemsSource AppLauncherValues => appLauncherValues;

        /// <summary>
        /// The WiFiEncryptionValues property.
        /// </summary>
        private readonly EvleVik.Models.XfPickerItemsSource wiFiEncryptionValues;
        public virtual EvleVik.Models.XfPickerItemsSource WiFiEncryptionValues => wiFiEncryptionValues;
        
        private SH.Shared.Dto.Enums.AppLauncher _appLauncher;

        /// <summary>
        /// The selected app launcher.
        /// </summary>
        public virtual SH.Shared.Dto.Enums.AppLauncher AppLauncher
        {
            get => _appLauncher;
            set
            {
                if (_appLauncher == value)
                    return;
                this.SetProperty(ref _appLauncher, value);
            }
        }
        private SH.Shared.Dto.Enums.WiFiEncryption _wiFiEncryption;

        /// <summary>
        /// The selected WiFi encryption.
        /// </summary>
        public virtual SH.Shared.Dto.Enums.WiFiEncryption WiFiEncryption
        {
            get => _wiFiEncryption;
            set
            {
                if (_wiFiEncryption == value)
                    return;
                this.SetProperty(ref _wiFiEncryption, value);
            }
        }     

        private bool _navigateToPromptPopup;

        #endregion
        
    }
}
