using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands.TrafficLight
{
	public class LongPulse : TrafficLightCommand
	{
		public LongPulse(EvleVik.BLE.Devices.TrafficLight trafficLight) : base(trafficLight)
		{
		}

		public override string DisplayName => "Long Pulse";
		
		/// <summary>
		/// Signal length byte 3 marks the long pulse used for periodic refresh.
		/// </summary>
		protected override byte SignalLength => 3;
	}
}
