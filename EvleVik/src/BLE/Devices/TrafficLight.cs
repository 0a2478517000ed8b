using System;
using System.Diagnostics;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Commands.TrafficLight;
using EvleVik.BLE.Logger;
using EvleVik.BLE.Utils;
using EvleVik.Helpers;
using SH.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
// ReSharper disable SuspiciousTypeConversion.Global

namespace EvleVik.BLE.Devices
{
	/// <summary>
	/// Traffic light device: on discovery it sends a long pulse and keeps re-sending it on a timer,
	/// and it relays short pulses when another light sends a command.
	/// </summary>
	public class TrafficLight : BasedOnCH
	{
		private DeviceTimer _deviceTimer;
		
		private static TimeSpan TrafficLightRefreshInterval => TimeSpan.FromSeconds(BleConfig.Instance.TrafficLightRefreshInterval);

		public override BleDeviceType BleDeviceType => BleDeviceType.TrafficLight;

		public override IBleCommand NewButtonCommand(ButtonCommand.Button buttonId)
		{
			switch (buttonId)
			{
				case ButtonCommand.Button.Button1:
					return new ShortPulse(this);
				default:
					return base.NewButtonCommand(buttonId);
			}
		}

		public override byte[] CommandData(ButtonCommand.Button buttonId)
		{
			switch (buttonId)
			{
				case ButtonCommand.Button.Button1:
					// Button1 is served by ShortPulse through NewButtonCommand, so asking for raw
					// data for it is treated as a caller error.
					throw new ArgumentOutOfRangeException($"{GetType()}, button:{buttonId}: unexcpected button");
				default:
					// Other buttons have no payload, so their base commands are empty and finish
					// at once with success.
					return null;
			}
			
		}

		public override void DeviceDiscovered()
		{
			BleDevice.Logger.Log(BleLogContext.Debug, this, "TrafficLight-Discovered");
			
			base.DeviceDiscovered();

			// Discovery can happen more than once, so any earlier timer is stopped before a new
			// one is made.
			_deviceTimer?.Stop();
			_deviceTimer = null;
			// A refresh interval of zero or less turns periodic refresh off; the first refresh
			// below still runs once.
			if (TrafficLightRefreshInterval > TimeSpan.Zero)
				_deviceTimer = new DeviceTimer(TrafficLightRefresh
					, TrafficLightRefreshInterval);

			MessagingCenter.Unsubscribe<object, string>(this, XfMessages.TrafficLightCommandSent);
			MessagingCenter.Subscribe<object, string>(this, XfMessages.TrafficLightCommandSent, TrafficLightCommandSentCallback);
			TrafficLightRefresh();
		}

		private void TrafficLightCommandSentCallback(object sender, string arg)
		{
			if (!AppSettings.Instance.SendToAllTrafficLights)
				return;
			
			// Skip the light that sent the message, so a press is not echoed back to the device
			// that made it.
			if (Identifier.Equals(arg))
				return;
			
			NewButtonCommand(ButtonCommand.Button.Button1).Send(null);
		}

		private void TrafficLightRefresh()
		{
			BleDevice.Logger.Log(BleLogContext.Debug, this, "TrafficLight-Refresh");

			// The timer restarts only after the pulse finishes, success or failure, so pulses
			// never overlap on one device.
			new LongPulse(this).Send((c, result) => _deviceTimer?.Restart());
		}

		#region Dispose

		private bool _disposed;
		
		protected override void Dispose(bool disposing)
		{
			// Guards against a second unsubscribe and timer stop when Dispose is called again.
			if (_disposed) 
				return;

			MessagingCenter.Unsubscribe<object, string>(this, XfMessages.TrafficLightCommandSent);

			_deviceTimer?.Stop();
			_deviceTimer = null;
			
			_disposed = true;
			base.Dispose(disposing);
		}

		#endregion
	}
}
