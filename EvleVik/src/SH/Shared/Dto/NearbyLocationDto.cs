using System.ComponentModel;

namespace SH.Shared.Dto
{
    public class NearbyLocationDto
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Distance is decimal while Azimuth is double; keep the types when mapping.
        /// </summary>
        public virtual decimal Distance { get; set; }
        public virtual double Azimuth { get; set; }
    }

}
