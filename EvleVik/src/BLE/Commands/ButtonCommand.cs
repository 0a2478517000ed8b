using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands
{
	public class ButtonCommand : BleCommand
	{
		/// <summary>
		/// Button1 starts at 1; NextButton cycles 1 to 2 to 3, then back to the default.
		/// </summary>
		public enum Button { Button1 = 1, Button2, Button3 }

		public override string DisplayName => $"ButtonCommand[{ButtonId}]";
		
		public static Button NextButton(Button buttonId, Button @default = Button.Button1)
		{
			switch (buttonId)
			{
				case Button.Button1: return Button.Button2;
				case Button.Button2: return Button.Button3;
				default: return @default;
			}
		}
		
		private readonly Button _buttonId;

		/// <summary>
		/// Password protection is decided per button by the device.
		/// </summary>
		public override bool IsPasswordProtected => BleDevice.IsPasswordProtected(ButtonId);

		public ButtonCommand(IBleDevice bleDevice, Button buttonId) : base(bleDevice)
		{
			_buttonId = buttonId;
		}
		public virtual Button ButtonId => _buttonId;
		
		public override byte[] BleCommandData()
		{
			return BleDevice.CommandData(ButtonId);
		}
	}

	public class NullButtonCommand : ButtonCommand
	{
		public NullButtonCommand(IBleDevice bleDevice, Button buttonId) : base(bleDevice, buttonId)
		{
		}

		/// <summary>
		/// Always empty, so Send reports success at once without using Bluetooth.
		/// </summary>
		public override byte[] BleCommandData() => null;
	}
}
