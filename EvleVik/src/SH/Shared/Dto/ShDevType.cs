namespace SH.Shared.Dto
{
    /// <summary>
    /// Device types as the raw integers of ShDeviceDto.DevType.
    /// </summary>
    public static class ShDevType
    {
        /// <summary>
        /// A plain BLE device that the server has no type for.
        /// </summary>
        public const int BLE = (int)ShDeviceDto.DeviceType.Unknown;
    }
}
