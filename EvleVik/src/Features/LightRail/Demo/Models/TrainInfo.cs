using System.ComponentModel;
using PropertyChanged;

namespace EvleVik.Features.LightRail.Demo.Models
{
    public class TrainInfo : INotifyPropertyChanged
    {
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual string TrainId { get; set; }

        public virtual string NextStation { get; set; }

        /// <summary>
        /// Each record gets the counter's value, then the counter increments: 70414, 70415, and so
        /// on.
        /// </summary>
        static int _counter = 70414;

        public static TrainInfo FakeObject()
        {
            var rtn = new TrainInfo();

            // The increment is not atomic, so concurrent callers could receive duplicate IDs.
            rtn.TrainId = $"{_counter++}";
            rtn.NextStation = "Oxford Street";
            return rtn;
        }
    }
}
