using System;
using System.ComponentModel;
using EvleVik.BLE.Utils;

namespace EvleVik.BLE.Devices
{
    public class BasedOnCH : BleDevice
    {
        public static Guid AdvertisementServiceGuid { get; } = Guid(1);
        public static Guid CommandCharacteristicGuid { get; } = Guid(3);
        public static Guid ResultCharacteristicGuid { get; } = Guid(4);

        /// <summary>
        /// Only a single digit cmd keeps the GUID well formed; Guid(1) yields C001 in the fourth
        /// group.
        /// </summary>
        private static Guid Guid(int cmd) => new Guid($"{{7C6B5200-A007-B001-C00{cmd}-0709147C6B52}}");

        public override BleDeviceType BleDeviceType => throw new NotImplementedException();
        
        /// <summary>
        /// Reading BleDeviceType throws, so this throws too.
        /// </summary>
        public override string? FullName => $"{BleDeviceType}-{Identifier}({BluetoothName})";
        
        public override Guid KnownService => AdvertisementServiceGuid;
        
        public override Guid CommandCharacteristic => CommandCharacteristicGuid;

        public override Guid ResultCharacteristic => ResultCharacteristicGuid;

        public override string? Identifier
        {
            get
            {
                if (!string.IsNullOrEmpty(BluetoothName))
                {
                    // Drops the "CH" prefix plus one separator character; a name of three
                    // characters or fewer throws, and "CH-0A1" gives "0A1".
                    return BluetoothName.Substring("CH".Length + 1);
                }

                return null;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Identifier is derived from BluetoothName, so its change must be raised too.
            if (args.PropertyName.Equals("BluetoothName"))
            {
                RaisePropertyChanged("Identifier");
            }
        }
    }
}
