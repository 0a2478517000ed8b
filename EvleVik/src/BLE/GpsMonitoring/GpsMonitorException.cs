using System;

namespace EvleVik.BLE.GpsMonitoring
{
    /// <summary>
    /// Wraps bookkeeping messages so they can be reported as crash telemetry.
    /// </summary>
    public class GpsMonitorException : Exception
    {
        public GpsMonitorException(string message) : base(message)
        {
        }
    }
}
