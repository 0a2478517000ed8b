#region Using

using System;
using Xamarin.Forms.Maps;

#endregion

namespace EvleVik.Features.Maps.Common
{
    /// <summary>
    /// Route line that also carries the distance and travel time to a location.
    /// </summary>
    public class XfRoute : Polyline
    {
        public virtual double DistanceToLocation
        {
            get => _distanceToLocation;
            set
            {
                // Exact double comparison, so only a bit-identical value skips the notification.
                if (_distanceToLocation == value)
                {
                    return;
                }

                _distanceToLocation = value;
                OnPropertyChanged(nameof(DistanceToLocation));
            }
        }

        public virtual TimeSpan TimeToLocation
        {
            get => _timeToLocation;
            set
            {
                // Equal durations raise no change notification.
                if (TimeSpan.Equals(_timeToLocation, value))
                {
                    return;
                }

                _timeToLocation = value;
                OnPropertyChanged(nameof(TimeToLocation));
            }
        }

        #region Fields

        private double _distanceToLocation;

        private TimeSpan _timeToLocation;

        #endregion
    }
}
