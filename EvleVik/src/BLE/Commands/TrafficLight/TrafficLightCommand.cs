using EvleVik.BLE.Commands.BasedOnCH;

namespace EvleVik.BLE.Commands.TrafficLight
{
	public abstract class TrafficLightCommand : BasedOnCHCommand
	{
		protected TrafficLightCommand(EvleVik.BLE.Devices.TrafficLight trafficLight) : base(trafficLight)
		{
		}

		protected override byte CallHearCmd => 0x01;

		protected abstract byte SignalLength { get; }
		
		public override byte[] BleCommandData()
		{
			// PelvoNo deviceID always 0
			byte deviceId = 0x00;
			// Payload is two bytes: device id, then pulse length; e.g. a long pulse gives 0x00,
			// 0x03.
			var data = new[] {deviceId, SignalLength};
			// Traffic lights use no password, so the empty password is always encoded.
			return EncodeCommand(CallHearCmd, EmptyPassword, data);
		}
	}
}
