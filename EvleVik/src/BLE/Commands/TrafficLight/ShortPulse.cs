namespace EvleVik.BLE.Commands.TrafficLight
{
	public class ShortPulse : TrafficLightCommand
	{
		public ShortPulse(EvleVik.BLE.Devices.TrafficLight trafficLight) : base(trafficLight)
		{
		}

		public override string DisplayName => "Short Pulse";
		
		/// <summary>
		/// Signal length byte 1 marks the short pulse sent for a Button1 press.
		/// </summary>
		protected override byte SignalLength => 1;
	}
}
