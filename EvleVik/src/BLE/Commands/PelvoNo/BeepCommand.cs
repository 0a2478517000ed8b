using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands.PelvoNo
{
	public class BeepCommand : BleCommand
	{
		public BeepCommand(EvleVik.BLE.Devices.PelvoNo pelvoNo) : base(pelvoNo)
		{
		}

		public override byte[] BleCommandData()
		{
			// A single fixed byte, so this command is never empty and always goes over Bluetooth.
			return new byte[] {0x83}; // generic-beep
		}
	}
}
