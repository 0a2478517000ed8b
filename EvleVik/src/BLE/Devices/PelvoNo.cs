using EvleVik.BLE.Utils;
using System;
using static EvleVik.BLE.Commands.ButtonCommand;

namespace EvleVik.BLE.Devices 
{
	public class PelvoNo : BasedOnSH
	{
        public override Guid KnownService { get => Guid.Parse("{00001C00-D102-11E1-9B23-000EFB0000A5}"); }
        public override Guid CommandCharacteristic { get => commandCharacteristic; }
        public override BleDeviceType BleDeviceType => BleDeviceType.PelvoNo;
        readonly Guid commandCharacteristic = Guid.Parse("{00001C01-D102-11E1-9B23-000EFB0000A5}");
        /// <summary>
        /// The advertised uuid differs from KnownService in its last group, as it does for Ptr600.
        /// </summary>
        public static Guid AdvertisementServiceGuid { get; } = Guid.Parse("{00001C00-D102-11E1-9B23-00025B00D5D5}");

        /// <summary>
        /// One command byte per button. Buttons outside 1–3 yield null.
        /// </summary>
        public override byte[] CommandData(Button buttonId)
        {
            switch (buttonId)
            {
                case Button.Button1: return new byte[] { 0x10 };
                case Button.Button2: return new byte[] { 0x30 };
                case Button.Button3: return new byte[] { 0x50 };
            }
            return null;
        }
    }
}
