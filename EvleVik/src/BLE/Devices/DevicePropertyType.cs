namespace EvleVik.BLE.Devices
{
    /// <summary>
    /// Names of device properties raised in property-changed notifications.
    /// </summary>
    public static class DevicePropertyType
    {
        public const string KontaktId = nameof(KontaktId);
        public const string BeaconId = nameof(BeaconId);
        public const string FirmwareVersion = nameof(FirmwareVersion);
    }
}
