#region Using

using Xamarin.Forms.Maps;

#endregion

namespace EvleVik.Features.Maps.Common
{
    /// <summary>
    /// Pin with a marker icon; the icon is only stored here and shown by whatever renders the pin.
    /// </summary>
    public class XfPin : Pin
    {
        public virtual MarkerIcon Icon
        {
            get => _markerIcon;
            set
            {
                // Reassigning the same icon raises no change notification.
                if (_markerIcon == value)
                {
                    return;
                }

                _markerIcon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        #region Fields

        private MarkerIcon _markerIcon;

        #endregion

        #region Enums

        public enum MarkerIcon
        {
            Default,
            PegMan,
            Destination
        }

        #endregion
    }
}
