using Plugin.BluetoothLE;

namespace EvleVik.BLE
{
    public static class ScannerExtension
    {
        /// <summary>
        /// Returns true only when the scanner has not been started; every other status, including
        /// unknown future values, counts as already running.
        /// </summary>
        public static bool StartIsRequired(this IScanner self)
        {
            switch (self.ScannerStatus)
            {
                case ScannerStatus.Stopped:
                    return true;

                case ScannerStatus.Paused:
                case ScannerStatus.Scanning:
                    return false;

                default:
                    return false;
            }
        }
    }
}
