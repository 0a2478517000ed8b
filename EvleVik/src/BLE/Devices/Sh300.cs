using Plugin.BluetoothLE;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Utils;
using EvleVik.Features.LightRail.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvleVik.BLE.Devices
{
    public class Sh300 : BleDevice
    {
        public override Guid KnownService => Guid.Parse("{6E400001-B5A3-F393-E0A9-E50E24DCCA9E}");
        public override Guid CommandCharacteristic { get => commandCharacteristic; }
        public override Guid NotifyCharacteristic => notifyCharacteristic;
        public static Guid AdvertisementServiceGuid { get; } = Guid.Parse("{6E405348-B5A3-F393-e0A9-E50E24DCCA9E}");
        public override BleDeviceType BleDeviceType => BleDeviceType.Sh300;
        /// <summary>
        /// Buttons carry no command data for this device.
        /// </summary>
        public override byte[] CommandData(ButtonCommand.Button buttonId) { return null; }

        readonly Guid commandCharacteristic = Guid.Parse("{6E400002-B5A3-F393-E0A9-E50E24DCCA9E}");
        readonly Guid notifyCharacteristic = Guid.Parse("{6E400003-B5A3-F393-E0A9-E50E24DCCA9E}");
        readonly Sh300AdvertisementData advertisementData = new Sh300AdvertisementData();
        public virtual Sh300AdvertisementData AdvertisementData => advertisementData;

        public override bool TrySet(IScanResult scanResult)
        {
            // Only the first service-data entry is parsed, and this happens before base.TrySet
            // runs.
            if (scanResult.AdvertisementData.ServiceData != null)
            {
                AdvertisementData.TrySet(scanResult.AdvertisementData.ServiceData.FirstOrDefault());
            }
            return base.TrySet(scanResult);
        }

        /// <summary>
        /// No remote lookup is made. The Bluetooth name becomes the description, and resolution
        /// completes at once with success.
        /// </summary>
        public override Task<bool> ResolveShProperties()
        {
            Description = BluetoothName;
            DeviceDtoResolved = true;
            return Task.FromResult(true);
        }
    }
}
