using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using Xamarin.Essentials;
using Prism.Mvvm;
using SH.Shared.Dto;
using System.IO;

namespace EvleVik.Features.Technician.ViewModels
{
    /// <summary>
    /// Holds one audio resource for a device, either a picked file or spoken text, plus the chosen
    /// language.
    /// </summary>
    public class AudioResourceViewModel : BindableBase
    {
        public AudioResourceViewModel()
        {
            LanguageValues = LanguagePickerItems();
            // The first item after sorting is the default language when it is present, so that
            // becomes the initial selection; an empty language list makes First throw.
            Language = (string)LanguageValues.First().Value;
        }

        /// <summary>
        /// Releases the picked file's stream; safe to call repeatedly because Stream is nulled
        /// afterwards.
        /// </summary>
        public virtual void Destroy()
        {
            Stream?.Dispose();
            Stream = null;
        }

        private Stream _stream;

        public virtual Stream Stream
        {
            get => _stream;
            set
            {
                if (Equals(_stream, value)) return;
                SetProperty(ref _stream, value);
            }
        }
        
        private FileInfo _fileInfo;
        
        public virtual FileInfo FileInfo
        {
            get => _fileInfo;
            set
            {
                if (Equals(_fileInfo, value)) return;
                SetProperty(ref _fileInfo, value);
            }
        }

        private string _fileName = string.Empty;

        public virtual string FileName
        {
            get => _fileName;
            set
            {
                if (string.Equals(_fileName, value)) return;
                // HasAudioFile and HasAudioResource are derived from FileName, so listeners are
                // told about them whenever the name changes.
                SetProperty(ref _fileName, value, () =>
                {
                    RaisePropertyChanged(nameof(HasAudioFile));
                    RaisePropertyChanged(nameof(HasAudioResource));
                });
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasAudioFile)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasAudioResource)));
                
            }
        }

        private string _textToSpeech = string.Empty;
        
        public virtual string TextToSpeech
        {
            get => _textToSpeech;
            set
            {
                if (string.Equals(_textToSpeech, value)) return;
                // HasTextToSpeech and HasAudioResource depend on TextToSpeech, so they are raised
                // together with it.
                SetProperty(ref _textToSpeech, value, () =>
                {
                    RaisePropertyChanged(nameof(HasTextToSpeech));
                    RaisePropertyChanged(nameof(HasAudioResource));
                });
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasTextToSpeech)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasAudioResource)));
            }
        }

        private string _language = string.Empty;

        public virtual string Language
        {
            get => _language;
            set
            {
                if (string.Equals(_language, value)) return;
                SetProperty(ref _language, value);
            }
        }

        public virtual bool HasAudioFile => !string.IsNullOrEmpty(FileName);
        public virtual bool HasTextToSpeech => !string.IsNullOrEmpty(TextToSpeech);
        public virtual bool HasAudioResource => HasAudioFile || HasTextToSpeech;

        public virtual async Task PickAudioFile()
        {
            AudioPlayer.Stop();
            var customFileType = new FilePickerFileType
            (new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                { DevicePlatform.Android, new[] { "audio/mp3", "audio/mpeg" } },
                { DevicePlatform.iOS, new[] { "public.audio" } },
            });
            // PickAsync returns null when the user cancels, and the current resource is then left
            // untouched.
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = "Select an audio file",
                FileTypes = customFileType
            });

            if (result == null) return;
            // Clearing first disposes the previous stream and empties TextToSpeech, so a file and
            // spoken text never coexist.
            ClearAudioResources();
            Stream = await result.OpenReadAsync();
            FileInfo = new FileInfo(result.FullPath);
            // FileName is set last, so by the time HasAudioFile becomes true, Stream and FileInfo
            // are already set.
            FileName = result.FileName;
        }

        /// <summary>
        /// async void: exceptions from playback are not observed by the caller.
        /// </summary>
        public virtual async void PlayAudioFile()
        {
            if (FileInfo != null)
            {
                await AudioPlayer.PlayFromFile(FileInfo);
            }                
        }

        public virtual async void SpeakTts()
        {
            await TextToSpeechHelper.SpeakAsync(TextToSpeech);
        }

        // the default language gets the key "<language> (default)"
        private static XfPickerItemsSource LanguagePickerItems()
        {
            var result = new XfPickerItemsSource();
            var defaultKey = string.Empty;

            foreach (var section in XfLanguage.Languages)
            {
                var keyValue = section.Language;
                if (ShDeviceDataDto.DefaultLanguageName.Equals(section.Language))
                {
                    defaultKey = $"{section.Language} (default)";
                    keyValue = defaultKey;
                }
                result.AddItem(keyValue, section.Language);
            }

            // ensure default language appears at top / default language always appears first
            // and other languages are alphabetically listed
            result.Sort((item1, item2) =>
                item1.Key.Equals(defaultKey)
                    ? -1
                    : item2.Key.Equals(defaultKey) ? 1 : string.Compare(item1.Key, item2.Key, StringComparison.Ordinal));
            return result;
        }

        public virtual void ClearAudioResources()
        {
            // Playback stops before the stream is disposed.
            AudioPlayer.Stop();
            Stream?.Dispose();
            Stream = null;
            FileInfo = null;
            FileName = string.Empty;
            TextToSpeech = string.Empty;
        }

        public virtual XfPickerItemsSource LanguageValues { get; }
    }
}
