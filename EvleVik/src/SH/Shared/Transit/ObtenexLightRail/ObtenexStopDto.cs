using System.ComponentModel;
using Xamarin.Essentials;

namespace SH.Shared.Transit.ObtenexLightRail
{
    public class ObtenexStopDto
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual string StopId { get; set; }
        public virtual string StopCode { get; set; }
        public virtual string StopName { get; set; }
        public virtual double Latitude { get; set; }
        public virtual double Longitude { get; set; }
        public virtual string StopNameWithDirection { get; set; }

        /// <summary>
        /// A new Location is built on every read from the current Latitude and Longitude, so
        /// changing either coordinate is reflected on the next read.
        /// </summary>
        public virtual Location Location => new Location(Latitude, Longitude);
    }

}
