/*
 * Averaging methods numbered from 1 (simple 1, exponential 2, strongest signal 3), so 0 matches
 * none. Only the last has a Description.
 */
using System.ComponentModel;

namespace SH.Shared
{
    public enum MovingAverageMethod
    {
        SimpleMovingAverage = 1,

        ExponentialMovingAverage,

        [Description("Strongest RSSI signal")]
        StrongestRssiSignal
    }
}
