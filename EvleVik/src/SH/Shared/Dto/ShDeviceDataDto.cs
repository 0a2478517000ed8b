using ImTools;
using Newtonsoft.Json;
using EvleVik.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SH.Shared.Dto
{
    public class ShDeviceDataDto : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        [JsonIgnore]
        public virtual int Id => DevdId;

        public virtual int DevdId { get; set; }

        public virtual int DevdDeviceId { get; set; }

        public virtual int? ButtonId { get; set; }

        public virtual string ShortDescription { get; set; } = string.Empty;

        public virtual string LongDescription { get; set; } = string.Empty;

        public virtual string Phone { get; set; } = string.Empty;

        public virtual bool NavigateToClusterPage { get; set; }

        private readonly ObservableCollection<ShDeviceDataAudioDto> _audios = new ObservableCollection<ShDeviceDataAudioDto>();

        /// <summary>
        /// A button without ButtonId is treated as index 0, so FindButtonByIndex(0) can match it.
        /// </summary>
        public virtual int ButtonIndex => ButtonId ?? 0;

        public virtual ObservableCollection<ShDeviceDataAudioDto> Audios => _audios;

        /// <summary>
        /// Static and mutable, so changing it alters the fallback language for every device.
        /// </summary>
        public static string DefaultLanguageName = "English";

        /// <summary>
        /// Picks one audio entry: none when the list is empty, the only entry when there is one,
        /// otherwise the requested language, then DefaultLanguageName, then the first entry. The
        /// chosen entry's DdaUrl and DdaMessage become the resource's Url and Tts.
        /// </summary>
        public virtual AudioResource AudioResource(string langNameEnglish)
            => Audios == null
                ? null
                : Audios.Count switch
                {
                    0 => null,
                    1 => Audios.First(),
                    _ => FindDeviceDataAudioByLanguage(langNameEnglish) ?? FindDeviceDataAudioByLanguage(DefaultLanguageName) ?? Audios.First(),
                } is ShDeviceDataAudioDto audio
                ? new AudioResource
                {
                    Url = audio.DdaUrl,
                    Tts = audio.DdaMessage,
                }
                : null;

        /// <summary>
        /// Exact, case-sensitive match on the English language name; returns null when no entry
        /// matches.
        /// </summary>
        private ShDeviceDataAudioDto FindDeviceDataAudioByLanguage(string langNameEnglish)
            => Audios?.FindFirst(audio => string.Equals(audio.LangNameEnglish, langNameEnglish));
    }
}
