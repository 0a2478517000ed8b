using Plugin.BluetoothLE;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Utils;
using System;
using System.Linq;

namespace EvleVik.BLE.Devices 
{
    /// <summary>
    /// iBeacon-style device recognised by a fixed manufacturer-data prefix. Its identity is the
    /// major and minor numbers that follow the prefix.
    /// </summary>
    public class KontaktBeacon : BleDevice
    {
        public override BleDeviceType BleDeviceType => BleDeviceType.Kontakt;

        int major;
        public virtual int MajorNumber
        {
            get => major;
            set
            {
                if (major == value) return;
                major = value;
                OnPropertyChanged(nameof(Identifier));
                OnPropertyChanged(nameof(MajorNumber));
            }
        }

        int minor;
        public virtual int MinorNumber
        {
            get => minor;
            set
            {
                if (minor == value) return;
                minor = value;
                OnPropertyChanged(nameof(Identifier));
                OnPropertyChanged(nameof(MinorNumber));
            }
        }

        /// <summary>
        /// For example, major 1 and minor 2 give "1.2". Both setters also raise a change for
        /// Identifier.
        /// </summary>
        public override string Identifier => $"{MajorNumber}.{MinorNumber}";

        public override string FriendlyName => String.IsNullOrEmpty(BluetoothName)
            ? "(iBeacon)"
            : base.FriendlyName;

        static readonly byte[] KontaktManufacturerData = new byte[] {
            76, 0, 2, 21, 
            247, 130, 109, 166, 79, 162, 78, 152, 128, 36, 
            188, 91, 113, 224, 137, 62
        };

        // Kontakt device doesn't want to be messed with if admin
        public override bool IsKnownDevice => (!EvleVik.Models.Account.Instance.IsAdminAccount ||
                                      !EvleVik.Features.Settings.Models.SettingsForTechnician.Instance.IgnoreBeacons) && base.IsKnownDevice;
        public override void Initialize(IScanResult scanResult)
        {
            base.Initialize(scanResult);

            // Any failure, such as missing or short manufacturer data, is swallowed and leaves
            // major and minor at their previous values, initially 0.
            try
            {
                var isGeneralDiscoverable = false;
                var bytes = BlePlugin.getAdvertisementData(scanResult, out isGeneralDiscoverable).ManufacturerData;
                // The two bytes after the prefix are major and the next two minor, read
                // big-endian. For example, 0x01 0x02 gives 258.
                var r1 = bytes.Skip(KontaktManufacturerData.Length).Take(2).ToArray();
                var r2 = bytes.Skip(KontaktManufacturerData.Length + 2).Take(2).ToArray();
                MajorNumber = Int32.Parse($"{r1[0]:X2}{r1[1]:X2}", System.Globalization.NumberStyles.HexNumber);
                MinorNumber = Int32.Parse($"{r2[0]:X2}{r2[1]:X2}", System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception)
            {
            }
        }

        public override byte[] CommandData(ButtonCommand.Button buttonId)
        {
            switch (buttonId)
            {
                case ButtonCommand.Button.Button1:
                case ButtonCommand.Button.Button2:
                case ButtonCommand.Button.Button3:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Equality rests only on the major.minor identifier, not on the Bluetooth address.
        /// </summary>
        public override bool IsEqualTo(IBleDevice device)
        {
            return !string.IsNullOrEmpty(Identifier) && Identifier == device.Identifier;
        }

        public static bool IsKontaktDevice(IScanResult scanResult)
        {
            var isGeneralDiscoverable = false;
            var bytes = BlePlugin.getAdvertisementData(scanResult, out isGeneralDiscoverable)?.ManufacturerData;
            // Data shorter than the prefix fails the check, because Take returns fewer bytes than
            // the prefix holds.
            return bytes != null && KontaktManufacturerData.SequenceEqual(bytes.Take(KontaktManufacturerData.Length));
        }
    }
}
