using System;

namespace EvleVik.BLE.RssiAnalyzer
{
    /// <summary>
    /// One reading: raw RSSI, its smoothed value, and the moving average up to and including it.
    /// </summary>
    public class RssiSample
    {
        public virtual DateTime Timestamp { get; set; }
        public virtual int Rssi { get; set; }
        public virtual int Filtered { get; set; }
        public virtual double MovingAverage { get; set; }
    }
}
