using EvleVik.BLE.Commands;
using EvleVik.BLE.Commands.CallHear;
using EvleVik.BLE.Utils;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static EvleVik.BLE.Commands.ButtonCommand;

namespace EvleVik.BLE.Devices
{
	public class CallHear : BasedOnCH
    {
        public override BleDeviceType BleDeviceType => BleDeviceType.CallHear;
		string _password = null;
		public static string Pin1 => "1234";
		public static string Pin2 => "5678";
        public static string DefaultPin => Pin1;

		/// <summary>
		/// Base handling runs first, then the derived properties are refreshed.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			if (String.Equals(args.PropertyName, nameof(BluetoothName)))
			{
				// HasPassword is computed from BluetoothName, so listeners need a change event
				// whenever the name changes.
				RaisePropertyChanged(nameof(HasPassword));
				return;
			}
			if (String.Equals(args.PropertyName, nameof(Identifier)) && !String.IsNullOrEmpty(Identifier))
			{
				// The stored password is loaded whenever a non-empty Identifier arrives.
				// AutoConnect is true only with a non-empty password and a stored flag of true; a
				// null flag counts as false.
				PasswordManager manager = new PasswordManager();
				var password = manager.Get(Identifier, out bool? isAutoConnect);
				Password = password;
				AutoConnect = !String.IsNullOrEmpty(password) && isAutoConnect == true;
			}
		}

		/// <summary>
		/// The character right after "CH" decides: "CHF1" has a password, "CHA1" does not. Names
		/// shorter than three characters have none.
		/// </summary>
		public virtual bool HasPassword => BluetoothName.Length >= "CH".Length + 1 && BluetoothName["CH".Length] > 'E';
		public virtual string Password
		{
			get => _password;
			set
			{
				// Ordinal comparison avoids raising a change event when the same value is assigned
				// again.
				if (System.String.Equals(_password, value, StringComparison.Ordinal)) return;
				SetProperty(ref _password, value);
			}
		}

		bool _autoConnect = false;
		public virtual bool AutoConnect
        {
			get => _autoConnect;
			set
            {
				if (_autoConnect == value) return;
				SetProperty(ref _autoConnect, value);
            }
        }

		public override bool IsPasswordSupported => true;
        public override bool IsPasswordProtected(Button buttonId)
        {
            switch (buttonId)
            {
                case Button.Button2:
                    // Button2 also counts as protected when the name marks the device as having a
                    // password.
                    return this.HasPassword || base.IsPasswordProtected(buttonId);

                default:
                    return base.IsPasswordProtected(buttonId);
            }
        }

        #region BleDevice<EvleVik.Features.LightRail.BurnRateRatio>.Commands
        public override IBleCommand NewButtonCommand(ButtonCommand.Button buttonId)
        {
            switch (buttonId)
            {
                case Button.Button1: return new DoorBell(this);
                case Button.Button2: return new OpenSwitch(this);
            }
            return base.NewButtonCommand(buttonId);
        }

        /// <summary>
        /// Button1 and Button2 are served by NewButtonCommand objects, so asking for their raw data
        /// throws.
        /// </summary>
        public override byte[] CommandData(ButtonCommand.Button buttonId)
        {
            switch (buttonId)
            {
                case Button.Button1:
                case Button.Button2:
                    throw new ArgumentOutOfRangeException(string.Format("{0}, button:{1}: unexcpected button", GetType(), buttonId));
                case Button.Button3:
                    return null;
            }
            return null;
        }
        #endregion
    }
}
