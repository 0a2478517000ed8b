#region Using

using Xamarin.Forms.Maps;

#endregion

namespace EvleVik.Features.Maps.Common
{
    /// <summary>
    /// Circle that carries a device identifier, so a drawn circle can be matched to its device.
    /// </summary>
    public class XfCircle : Circle
    {
        public virtual string DeviceIdentifier
        {
            get => _deviceIdentifier;
            set
            {
                // Ordinal comparison; setting the same identifier raises no change notification.
                if (string.Equals(_deviceIdentifier, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _deviceIdentifier = value;
                OnPropertyChanged(nameof(DeviceIdentifier));
            }
        }

        #region Fields

        private string _deviceIdentifier;

        #endregion
    }
}
