using Newtonsoft.Json;
using Xamarin.Forms;

namespace SH.Shared
{
    /// <summary>
    /// Holds one value per platform so a single setting can differ between Android and iOS.
    /// </summary>
    public class PlatformSpecific<T>
    {
        public virtual T Android { get; set; }
        public virtual T iOS { get; set; }

        /// <summary>
        /// The value for the platform the app runs on.
        /// </summary>
        [JsonIgnore]
        public virtual T Value
        {
            get => Device.RuntimePlatform == Device.iOS ? iOS : Android;
            set
            {
                if (Device.RuntimePlatform == Device.iOS)
                    iOS = value;
                else
                    Android = value;
            }
        }
    }
}
