using SH.Shared.Transit;
using System.Collections.Generic;

namespace EvleVik.Features.Transit.Models
{
    public class NextArrivalsResult
    {
        /// <summary>
        /// Nothing initializes this list, so it stays null until assigned; check before iterating.
        /// </summary>
        public virtual List<NextArrivalDto> NextArrivals { get; set; }
        public virtual bool IsFixedTimetables { get; set; }
        public virtual GtfsStopDto Stop { get; set; }
        
    }
}
