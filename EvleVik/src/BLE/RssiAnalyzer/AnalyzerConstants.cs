namespace EvleVik.BLE.RssiAnalyzer
{
    /// <summary>
    /// Allowed ranges for the analyzer and scan settings; properties are virtual so they can be
    /// overridden.
    /// </summary>
    public class AnalyzerConstants
    {
        public virtual int MinScanTime                  { get { return  0; } }
        public virtual int MaxScanTime                  { get { return 11; } }
        public virtual int MinOperationTimeout          { get { return  1; } }
        public virtual int MaxOperationTimeout          { get { return 15; } }
        /// <summary>
        /// RSSI window bounds in seconds, matching the seconds comparison in Analyzer.Add.
        /// </summary>
        public virtual int MinRssiWindow                { get { return  5; } }
        public virtual int MaxRssiWindow                { get { return 60; } }
        /// <summary>
        /// Smoothing window counts samples, not seconds.
        /// </summary>
        public virtual int MinSmoothingWindow           { get { return  1; } }
        public virtual int MaxSmoothingWindow           { get { return 10; } }
        public virtual int MinGracePeriod               { get { return  0; } }
        public virtual int MaxGracePeriod               { get { return 30; } }
        public virtual int MinPtrQualifyingPeriod       { get { return  0; } }
        public virtual int MaxPtrQualifyingPeriod       { get { return 60; } }
        public virtual int MinTrafficLightRefreshInterval { get { return 0; } }
        public virtual int MaxTrafficLightRefreshInterval { get { return 120; } }
    }
}
