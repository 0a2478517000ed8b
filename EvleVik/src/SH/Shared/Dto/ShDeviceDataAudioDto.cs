using System.ComponentModel;

namespace SH.Shared.Dto
{
    /// <summary>
    /// Audio message entry; each setter raises PropertyChanged only on an actual change, compared
    /// with string.Equals so null equals null.
    /// </summary>
    public class ShDeviceDataAudioDto : INotifyPropertyChanged
    {
        private string _ddaUrl;
        private string _ddaMessage;
        private string _langNameEnglish;
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual string DdaUrl
        {
            get => _ddaUrl;
            set
            {
                // Skipping equal values avoids redundant UI refreshes when the same data is
                // reassigned.
                if (string.Equals(_ddaUrl, value)) return;
                _ddaUrl = value;
                OnPropertyChanged(nameof(DdaUrl));
            }
        }


        public virtual string DdaMessage
        {
            get => _ddaMessage;
            set
            {
                if (string.Equals(_ddaMessage, value)) return;
                _ddaMessage = value;
                OnPropertyChanged(nameof(DdaMessage));
            }
        }

        public virtual string LangNameEnglish
        {
            get => _langNameEnglish;
            set
            {
                if (string.Equals(_langNameEnglish, value)) return;
                _langNameEnglish = value;
                OnPropertyChanged(nameof(LangNameEnglish));
            }
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread; no event is raised when nobody is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
