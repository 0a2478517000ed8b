/*
 * Kinds of BLE device the app tells apart. Unknown is 0, the default for an unset value.
 */
namespace EvleVik.BLE.Utils
{
    public enum BleDeviceType
    {
        Unknown,

        PelvoNo,

        CallHear,

        Kontakt,

        Ptr600,

        TrafficLight,

        Sh300
    }
}
