using System.ComponentModel;
using PropertyChanged;

namespace EvleVik.Features.LightRail.Demo.Models
{
    /// <summary>
    /// PropertyChanged.Fody weaves change notification into the auto-properties at build time, so
    /// no setter raises the event by hand.
    /// </summary>
    public class StationInfo : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual string StationId { get; set; }

        public virtual string StationName { get; set; }

        static int _counter = 1000;

        public static StationInfo FakeObject()
        {
            var rtn = new StationInfo();

            // Each call takes the counter, then increments it: 1000, 1001, and so on.
            rtn.StationId = $"{_counter++}";
            rtn.StationName = "Grand Central Station";
            return rtn;
        }
    }
}
