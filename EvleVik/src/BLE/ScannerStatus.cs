/*
 * States the scanner can be in. Stopped is 0 and therefore the default value.
 */
namespace EvleVik.BLE
{
    public enum ScannerStatus
    {
        Stopped,

        Scanning,

        Paused
    }
}
