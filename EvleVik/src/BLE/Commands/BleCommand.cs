/*
 * Sends one command's bytes to a BLE device and reports the outcome once through a callback. Send
 * rejects reuse, treats empty data as instant success, pauses the shared scanner, takes the device
 * semaphore without waiting, and connects first if needed. SendData then finds the command
 * characteristic and writes to it. If a notify characteristic is set, it listens for notifications
 * before writing. Otherwise a result characteristic, if set, is read and judged by Succeeded.
 * OnSuccess and OnError both invoke the callback and then Dispose, which unsubscribes, may
 * disconnect, releases the lock, resumes the scanner and, after a success, sends NextCommand with
 * the same callback.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BluetoothLE;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Logger;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;
using EvleVik.Features.Settings.Models;
using SH.Shared;

namespace EvleVik.BLE.Commands
{
	/// <summary>
	///		BLE COMMAND
	///		-----------
	///
	///		using the command:
	///
	///		command.Send( (command, result) => ... );
	///		
	///		base class note:
	///				succeeded - the base class always returns true. if we don't expect a result like the traffic-light - we don't even reach here as we do not read the response. 
	///					
	///		command code - base class note:
	///			don't break down the code to functions, it will break the readability and traceability of the error reason.
	///
	///
	/// </summary>
	public abstract class BleCommand : IBleCommand
	{
		/// <summary>
		/// Resolved once for all commands; Send pauses it and Dispose resumes it when Send did.
		/// </summary>
		protected static IScanner Scanner { get; } = App.ContainerProvider.Resolve<IScanner>();
		/// <summary>
		/// Shared by every command; Log guards it with a null check, but OnDataRead and OnError
		/// call it directly.
		/// </summary>
		private static readonly IBleLogger _logger = App.ContainerProvider.Resolve<IBleLogger>();

		/// <summary>
		/// Shared counter for all instances; each id shows up in log lines as DisplayName[id].
		/// </summary>
		private static int _incrementalId;

		private readonly int _id;
		private readonly IBleDevice _bleDevice;
		
		/// <summary>
		/// Read once per instance, and each Rx stage (status, discovery, write, read, notification)
		/// gets this timeout on its own rather than sharing one overall budget.
		/// </summary>
		private readonly TimeSpan _operationTimeout = BleConfig.Instance.OperationTimeoutTimeSpan;

		/// <summary>
		/// True only when this instance got the device semaphore; Dispose releases the lock and may
		/// disconnect only if it is set.
		/// </summary>
		private bool _lockTaken;
		private bool _scannerPaused;
		/// <summary>
		/// Nothing here clears this flag, so any later Send on this instance is rejected as in use.
		/// </summary>
		private bool _sending;
		/// <summary>
		/// Null until an outcome exists: OnSuccess sets true and OnError sets false. Dispose tests
		/// == true and == false, so null, as with an empty command, counts as neither.
		/// </summary>
		private bool? _commandSent;
		/// <summary>
		/// Passed on to NextCommand, so one callback hears from each command of a chain in turn.
		/// </summary>
		private Action<BleCommand, bool> _commandSentCallback;

		private IDisposable _statusChangedSubscription;
		private IDisposable _characteristicSubscription;
		private IDisposable _writeSubscription;
		private IDisposable _readSubscription;
		private IDisposable _notifySubscription;
		private IDisposable _notificationReceivedSubscription;

		private IGattCharacteristic _notificationCharacteristic;

		/// <summary>
		/// Send sets this when it had to open the link; it is copied to NextCommand so the link is
		/// dropped once the chain ends.
		/// </summary>
		private bool _cancelConnection;
		private IBleCommand _nextCommand;
		private bool _verbose;

		/// <summary>
		/// Messages at this level or above are logged only when the technician's verbose setting is
		/// on.
		/// </summary>
		private const int VerboseLogging = 10;

		protected BleCommand(IBleDevice bleDevice)
		{
			_id = Interlocked.Increment(ref _incrementalId);
			_bleDevice = bleDevice;
		}

		public virtual IBleDevice BleDevice => _bleDevice;
		public abstract byte[] BleCommandData();

		/// <summary>
		/// An exception from BleCommandData yields false here, while Send would route the same
		/// exception to OnError.
		/// </summary>
		public virtual bool IsNullCommand()
		{
			try
			{
				var data = BleCommandData();
				return data == null || !data.Any();
			}
			catch
			{
				// ignored
			}

			return false;
		}
		
		public virtual bool IsPasswordProtected => false;

		public virtual IBleCommand NextCommand // null if none
		{
			get => _nextCommand;
			set => _nextCommand = value;
		}

		public virtual bool CancelConnection
		{
			get => _cancelConnection;
			set => _cancelConnection = value;
		}

		public virtual string DisplayName => GetType().Name;

		public virtual bool Verbose
		{
			get => _verbose;
			set => _verbose = value;
		}

		/// <summary>
		/// Guid.Empty turns a stage off: with no result characteristic, the write alone decides
		/// success; with no notify characteristic, no notification is awaited.
		/// </summary>
		protected virtual Guid ResultCharacteristicGuid => BleDevice?.ResultCharacteristic ?? Guid.Empty;
		protected virtual Guid NotifyCharacteristicGuid => BleDevice?.NotifyCharacteristic ?? Guid.Empty;

		#region Log
		
		protected virtual void Log(string description)
		{
			_logger?.Log(BleLogContext.BleCommand, BleDevice, $"{DisplayName}[{_id}]: {description}");
		}
		
		protected virtual void Log(int level, string description)
		{
			// Example: Log(10, "...") is dropped while the setting is off, but Log(9, "...") and
			// Log("...") always go through.
			if(level >= VerboseLogging && !SettingsForTechnician.Instance.VerboseLogging) return;
			Log(description);
		}

		#endregion

		#region Send command (entry point)

		public virtual void Send(Action<BleCommand, bool> commandSentCallback)
		{
			// A command object can be sent only once at a time; a second Send while in flight is
			// rejected before it touches the callback, the scanner or the lock of the first.
			if (_sending)
			{
				Log($"ERROR {new CommandIsInUseException().Message}");
				commandSentCallback?.Invoke(this, false);
				return;
			}

			// Stored before the empty-data check so that even an empty command reports to the
			// caller.
			_commandSentCallback = commandSentCallback;

			try
			{
				var data = BleCommandData();
				// Empty data counts as success. Dispose finds no lock or scanner pause to undo,
				// and since _commandSent stays null, NextCommand is not sent.
				if (data == null || !data.Any())
				{
					Log(VerboseLogging, "Command is empty");
					InvokeCommandSentCallback(true);
					Dispose();
					return;
				}

				Log("Begin - send command");
				
				Scanner.Pause();
				// The flag is set before the disposed check, so if that check throws, Dispose
				// still resumes the scanner.
				_scannerPaused = true;
				
				if (BleDevice.IsDisposed)
					throw new BleDeviceIsDisposedException();

				_sending = true;
				// Zero wait: if another command holds the device, this one fails as busy at once
				// instead of queueing. _lockTaken stays false, so Dispose neither releases nor
				// disconnects.
				_lockTaken = BleDevice.Semaphore.Wait(TimeSpan.FromMilliseconds(0));

				if (!_lockTaken)
				{
					Log("Bluetooth device is busy");
					throw new BleDeviceIsBusyException();
				}




				// On an existing link, CancelConnection keeps the caller's value, so success does
				// not drop a link this command did not open.
				if (BluetoothDevice.IsConnected())
					SendData(data);
				else
				{
					Log(VerboseLogging, "Connecting...");

					CancelConnection = true;
					// The status stream is subscribed before Connect so the Connected status
					// reaches DeviceStatusChanged; if no status arrives within the timeout, the
					// command fails.
					_statusChangedSubscription = BluetoothDevice.WhenStatusChanged()
						.Timeout(_operationTimeout)
						.Subscribe(status => DeviceStatusChanged(status, data)
							, exception => OnError(ErrorReason.WhenStatusChanged, exception));

					BluetoothDevice.Connect(BlePlugin.ConnectionConfiguration());
				}
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		private void DeviceStatusChanged(ConnectionStatus status, byte[] data)
		{
			try
			{
				switch (status)
				{
					case ConnectionStatus.Connected:
						Log(VerboseLogging, "Connected.");

						// Once discovery has started, later Connected statuses are ignored.
						// Disposing the status stream first stops it from firing again.
						if (_characteristicSubscription == null)
						{
							ObjectExtension.SafeDispose(ref _statusChangedSubscription);
							SendData(data);
						}

						break;
				}
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		private void SendData(byte[] data)
		{
			try
			{
				// The first pass with a notify characteristic subscribes and returns. The
				// subscriber then calls SendData again, and now _notificationReceivedSubscription
				// is set, so that pass goes on to the write.
				if (NotifyCharacteristicGuid != Guid.Empty)
					if (_notificationReceivedSubscription == null)
					{
						// when receiving response data via notify, the data must be listened to before sending onto the
						// command-characteristic in order not miss any data
						SubscribeToNotificationsBeforeSend(data);	
						return;
					}

				Log(VerboseLogging, "Discovering writable characteristic...");
				_characteristicSubscription = BluetoothDevice.WhenKnownCharacteristicsDiscovered(BleDevice.KnownService, BleDevice.CommandCharacteristic)
					.Timeout(_operationTimeout)
					.Subscribe(
						characteristic => SendData(characteristic, data),
						exception => OnError(ErrorReason.WhenKnownCharacteristicsDiscovered, exception));
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		protected virtual void SubscribeToNotificationsBeforeSend(byte[] data)
		{
			_notifySubscription = BluetoothDevice.WhenKnownCharacteristicsDiscovered(BleDevice.KnownService, NotifyCharacteristicGuid)
				.Timeout(_operationTimeout)
				.Subscribe(async characteristic =>
				    {
					    try
					    {
						    _notificationCharacteristic = characteristic;
						    await _notificationCharacteristic.EnableNotifications(false);
						    
						    // If no notification arrives within the timeout, the command fails.
						    _notificationReceivedSubscription = _notificationCharacteristic.WhenNotificationReceived()
							    .Timeout(_operationTimeout)
							    .Subscribe(result =>
							    {
								    WhenNotificationReceived(result.Data);
								    Console.WriteLine($"{result.Data?.Length ?? 0}");
							    },
								    exception => OnError(ErrorReason.WhenNotificationReceived, exception));

						    // write after the expectation to receive notification is set
						    SendData(data);
					    }
					    catch (Exception exception)
					    {
						    OnError(ErrorReason.WhenNotificationCharacteristicsDiscovered, exception);
					    }
				    }
				    , exception => OnError(ErrorReason.WhenNotificationCharacteristicsDiscovered, exception));
		}

		/// <summary>
		/// By default, the first notification counts as success whatever its content; overrides
		/// decide otherwise.
		/// </summary>
		protected virtual void WhenNotificationReceived(byte[] resultData)
		{
			OnSuccess(true);
		}

		protected virtual void SendData(IGattCharacteristic characteristic, byte[] data)
		{
			try
			{
				Log(VerboseLogging, "Writing data...");
				// The discovery subscription is dropped before writing so that a repeated
				// discovery cannot write a second time.
				ObjectExtension.SafeDispose(ref _characteristicSubscription);
				_writeSubscription = characteristic.Write(data)
					.Timeout(_operationTimeout)
					.Subscribe(result => OnDataSent(),
						exception =>
						{
							// With notify on, a TaskCanceledException from the write is ignored
							// and the notification, or its timeout, decides the outcome; any other
							// write error fails the command.
							if(NotifyCharacteristicGuid == Guid.Empty || !(exception is TaskCanceledException))
								OnError(ErrorReason.Write, exception);
						});
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		protected virtual void OnDataSent()
		{
			try
			{
				Log(VerboseLogging, "Data sent.");
				
				// With notify on, completion comes from WhenNotificationReceived, not from the
				// write.
				if (NotifyCharacteristicGuid != Guid.Empty) return;

				if (ResultCharacteristicGuid != Guid.Empty)
					ReceiveCommandResult();
				else
					OnSuccess(true);
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}
		
		#endregion

		#region Receive command result
		
		private void ReceiveCommandResult()
		{
			try
			{
				Log(VerboseLogging, "Discovering readable characteristic...");
				// Reuses the field that SendData(characteristic, data) cleared before writing.
				_characteristicSubscription = BluetoothDevice.WhenKnownCharacteristicsDiscovered(BleDevice.KnownService, ResultCharacteristicGuid)
					.Timeout(_operationTimeout)
					.Subscribe(
						characteristic => ReadData(characteristic),
						exception => OnError(ErrorReason.WhenKnownCharacteristicsDiscovered, exception));
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		private void ReadData(IGattCharacteristic characteristic)
		{
			try
			{
				Log(VerboseLogging, "Reading data...");
				ObjectExtension.SafeDispose(ref _characteristicSubscription);
				_readSubscription = characteristic.Read()
					.Timeout(_operationTimeout)
					.Subscribe(result => OnDataRead(result),
						exception => OnError(ErrorReason.Read, exception));
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}

		private void OnDataRead(CharacteristicGattResult result)
		{
			try
			{
				Log(VerboseLogging, $"Received [{BitConverter.ToString(result?.Data ?? new byte[0])}].");
				// Data may be null here. A failure also logs the raw bytes without the verbose
				// filter.
				var succeeded = Succeeded(result?.Data);
				if (!succeeded)
				{
					_logger.Log(BleLogContext.BleCommand, BleDevice, $"Ble return: [{BitConverter.ToString(result?.Data ?? new byte[0])}]");
				}
				OnSuccess(succeeded);
			}
			catch (Exception exception)
			{
				OnError(null, exception);
			}
		}
		
		/// <summary>
		/// The base accepts any reply; subclasses override it to parse the result bytes.
		/// </summary>
		protected virtual bool Succeeded(byte[] resultData)
		{
			return true;
		}

		#endregion
		
		#region Response processing

		private void InvokeCommandSentCallback(bool result)
		{
			// Exceptions from the callback are swallowed so Dispose still runs and the chain can
			// go on.
			try
			{
				Log(VerboseLogging, $"Invoke callback. result: {result}.");
				_commandSentCallback?.Invoke(this, result);
				Log(VerboseLogging, "Callback invoked.");
			}
			catch (Exception e)
			{
				Console.WriteLine($"InvokeCommandSentCallback: {e}");
				Log(VerboseLogging, $"Invoke callback: {e}.");
			}
		}

		/// <summary>
		/// The flag must be set before Dispose reads it. The callback runs while the lock is still
		/// held, so a command sent from inside it to the same device fails as busy.
		/// </summary>
		protected virtual void OnSuccess(bool result)
		{
			_commandSent = true;
			InvokeCommandSentCallback(result);
			Dispose();
		}

		protected virtual void OnError(ErrorReason? reason, Exception exception)
		{
			try
			{
				Log($"ERROR[{reason}] {exception.Message}");

				_commandSent = false;
				InvokeCommandSentCallback(false);

				// A busy device gets the false callback but no FailedToSendCommand mark and no
				// failure log; finally still disposes.
				if (exception is BleDeviceIsBusyException)
					return;
				

				if (BleDevice.BleDeviceType != BleDeviceType.TrafficLight)
				{
					BleDevice.FailedToSendCommand = true;
				}

				_logger.Log(BleLogContext.BleCommand, BleDevice, "Failed to send command");
			}
			finally
			{
				Dispose();
			}
		}

		private class BleDeviceIsDisposedException : Exception
		{
			public override string Message => "Bluetooth device was disposed";
		}

		private class CommandIsInUseException : Exception
		{
			public override string Message => "The requested command is in use";
		}

		private class BleDeviceIsBusyException : Exception
		{
			public override string Message => "Bluetooth device is busy";
		}

		/// <summary>
		/// A reason prints by name in the error log, e.g. ERROR[Write]; a null reason prints as
		/// ERROR[].
		/// </summary>
		protected enum ErrorReason
		{
			WhenStatusChanged = 0,
			WhenKnownCharacteristicsDiscovered = 1,
			Write = 2,
			Read = 3,
			WhenNotificationCharacteristicsDiscovered = 4,
			WhenNotificationReceived = 5
		}
		
		#endregion

		#region Dispose

		private IDevice BluetoothDevice => BleDevice.BluetoothDevice;
		
		private bool _disposed;
		protected virtual void Dispose(bool disposing)
		{
			// OnSuccess and OnError can both reach here for one command; the flag makes any second
			// call a no-op.
			if (_disposed) return;
			
			if (disposing)
			{
				try
				{
					if (_notificationCharacteristic != null)
						_notificationCharacteristic.DisableNotifications().Subscribe();
				}
				catch (Exception exception)
				{
					Log($"{DisplayName}.Dispose.disable-notifications: {exception}");
				}

				try
				{
					Log(VerboseLogging, "disposing: cancel-connection.");

					// Disconnects when this command opened the link and no chained command will
					// reuse it, or on any failure while connected; only a command that took the
					// device's lock owns its link, so a busy device's connection stays.
					if (_lockTaken && (CancelConnection && (NextCommand == null || _commandSent == false) || BluetoothDevice != null && BluetoothDevice.IsConnected() && _commandSent == false))
					{
						BluetoothDevice?.SafeCancelConnection();
					}
				}
				catch (Exception exception)
				{
					Log($"{DisplayName}.Dispose.cancel-connection: {exception}");
				}

				try
				{
					Log(VerboseLogging, "disposing: dispose-subscriptions.");

					ObjectExtension.SafeDispose(ref _statusChangedSubscription);
					ObjectExtension.SafeDispose(ref _characteristicSubscription);
					ObjectExtension.SafeDispose(ref _writeSubscription);
					ObjectExtension.SafeDispose(ref _readSubscription);
					ObjectExtension.SafeDispose(ref _notifySubscription);
					ObjectExtension.SafeDispose(ref _notificationReceivedSubscription);
				}
				catch (Exception exception)
				{
					Log($"{DisplayName}.Dispose.dispose-subscriptions: {exception}");
				}

				try
				{
					Log(VerboseLogging, "disposing: unlock & resume.");

					// Released before NextCommand is sent, so the next command can take the same
					// device's lock.
					if (_lockTaken)
					{
						BleDevice.Semaphore.Release();
						Log(VerboseLogging, "disposing: lock released.");
					}

					// Only a command that paused the scanner resumes it, so another command's pause
					// is not ended.
					if (_scannerPaused) Scanner.Resume();

					// The chain moves on only after a success; after an error it stops with that
					// command's false callback.
					if (_commandSent == true && NextCommand != null)
					{
						Log(VerboseLogging, "disposing: calling next command.");

						// Example: a command that connected succeeds with NextCommand set, so the
						// link stays up; the next command inherits true and drops the link when it
						// finishes.
						NextCommand.CancelConnection = CancelConnection;
						NextCommand.Send(_commandSentCallback);
					}
				}
				catch (Exception exception)
				{
					Log($"{DisplayName}.Dispose: {exception}");
				}
			}

			_disposed = true;
		}

		public virtual void Dispose()
		{
			Log(VerboseLogging, $"Dispose (disposed: {_disposed})...");
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
