#region Using

using System;
using Xamarin.Forms.Maps;

#endregion

namespace EvleVik.Features.Maps.Common
{
    /// <summary>
    /// Centre and radius of the map region after a move.
    /// </summary>
    public class XfMapEventArgs : EventArgs
    {
        private readonly double _radius;
        private readonly double _latitude;
        private readonly double _longitude;

        public XfMapEventArgs(double latitude, double longitude, double radius)
        {
            _latitude = latitude;
            _longitude = longitude;
            _radius = radius;
        }

        public virtual double Latitude => _latitude;

        public virtual double Longitude => _longitude;

        public virtual double Radius => _radius;
    }
}
