using System;

namespace EvleVik.BLE.Logger
{
    /// <summary>
    /// Plain log entry; DateTime defaults to the moment of creation.
    /// </summary>
    public class BleLogItem
    {
        /// <summary>
        /// Local time, matching the analyzer's DateTime.Now timestamps.
        /// </summary>
        public virtual DateTime DateTime { get; set; } = DateTime.Now;
        public virtual BleLogContext Context { get; set; }
        public virtual string BleDevice { get; set; }
        public virtual string Description { get; set; }
    }
}
