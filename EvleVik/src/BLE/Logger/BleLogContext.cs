/*
 * Categories a log entry can be tagged with, naming the area that produced it. Other is 0 and so
 * is the default value.
 */
namespace EvleVik.BLE.Logger
{
    public enum BleLogContext
    {
        Other,

        Scanner,

        BleCommand,

        BleAnalyzer,

        ShViewModel,

        Barrel,

        Debug
    }
}
