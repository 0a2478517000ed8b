using EvleVik.BLE.Utils;
using System;
using static EvleVik.BLE.Commands.ButtonCommand;

namespace EvleVik.BLE.Devices
{
	public class Ptr600 : BasedOnSH
	{
        public override Guid KnownService { get => new Guid("{00001C00-D102-11E1-9B23-000EFB0000A6}"); }
        public override Guid CommandCharacteristic { get => commandCharacteristic; }
        public override BleDeviceType BleDeviceType => BleDeviceType.Ptr600;
        /// <summary>
        /// Each button sends one byte, the ASCII digits '1' to '3'. Any other button asserts in
        /// debug builds and returns null.
        /// </summary>
        public override byte[] CommandData(Button buttonId)
        {
            switch (buttonId)
            {
                case Button.Button1: return new byte[] { 0x31 };
                case Button.Button2: return new byte[] { 0x32 };
                case Button.Button3: return new byte[] { 0x33 };
                default: System.Diagnostics.Debug.Assert(false, "internal error"); break;
            }
            return null;
        }

        readonly Guid commandCharacteristic = Guid.Parse("{00001C01-D102-11E1-9B23-000EFB0000A6}");
        /// <summary>
        /// The advertised service uuid differs from KnownService in its last group, so discovery
        /// and connection use different uuids.
        /// </summary>
        public static Guid AdvertisementServiceGuid { get; } = Guid.Parse("{00001C00-D102-11E1-9B23-00025B00D5D8}");
	}
}
