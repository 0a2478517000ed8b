using Plugin.BluetoothLE;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Utils;
using EvleVik.Features.LightRail.Models;
using EvleVik.Helpers.Net;
using EvleVik.Models;
using SH.Shared;
using SH.Shared.Dto;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Xamarin.Forms.Internals;
using static EvleVik.BLE.Commands.ButtonCommand;
using Prism.Ioc;
using Xamarin.Essentials;

namespace EvleVik.BLE.Devices 
{
    public class KontaktBle : BleDevice
    {
        public override BleDeviceType BleDeviceType => BleDeviceType.Unknown;

        string kontaktId;
        public virtual string KontaktId
        {
            get => kontaktId;
            set {
                if (String.Equals(kontaktId, value, StringComparison.Ordinal)) return;
                kontaktId = value;
                OnPropertyChanged(DevicePropertyType.KontaktId);
            }
        }

        string beaconId;
        public virtual string BeaconId
        {
            get => beaconId;
            set
            {
                if (String.Equals(beaconId, value, StringComparison.Ordinal)) return;
                beaconId = value;
                OnPropertyChanged(DevicePropertyType.BeaconId);
            }
        }

        string firmwareVersion = null;
        public virtual string FirmwareVersion
        {
            get => firmwareVersion;
            set
            {
                if (String.Equals(firmwareVersion, value, StringComparison.Ordinal)) return;
                firmwareVersion = value;
                OnPropertyChanged(DevicePropertyType.FirmwareVersion);
            }
        }

        protected static IHttpLogger HttpLogger { get; } = App.ContainerProvider.Resolve<IHttpLogger>();

        byte? batteryLevel = null;
        public virtual byte? BatteryLevel => batteryLevel;
        static readonly byte Shuffled = 0x01;
        static readonly byte NonShuffled = 0x02;
        static readonly byte[] KontaktUuid = new byte[] { 0x6a, 0xfe };
        static readonly byte BatteryLevelNotApplicable = 0XFF;

        /// <summary>
        /// The battery level is read at most once. After batteryLevel is set, including to 0xFF on
        /// failure, later scan results skip all parsing.
        /// </summary>
        public override bool TrySet(IScanResult scanResult)
        {
            var ret = base.TrySet(scanResult);
            
            if (BatteryLevel.HasValue == true) return ret;
            // Service data is parsed only once the device has been known for at least 1.5 s.
            if (DateTime.Now.Subtract(DiscoveringTime) < TimeSpan.FromSeconds(1.5)) return ret;

            var serviceData = scanResult.AdvertisementData?.ServiceData;
            if (serviceData == null) return ret;

            // https://kontakt.io/blog/estimote-vs-kontakt/
            serviceData.ForEach(bytes => {
                // Only service-data entries starting with the 0x6a 0xfe uuid bytes are considered.
                if (!KontaktUuid.SequenceEqual(bytes.Take(KontaktUuid.Length))) return;

                try
                {
                    var frameType = bytes[KontaktUuid.Length];
                    if (frameType != Shuffled && frameType != NonShuffled) return;

                    // Layout after the 2-byte uuid: frame type at index 2, firmware at indexes
                    // 4–5, battery at 6, id text from 8 onward. For example, firmware bytes 4 and
                    // 1 give "4.1".
                    var firmwareVersionBytes = bytes.Skip(KontaktUuid.Length + 2).Take(2).ToArray();
                    var batteryLevelBytes = bytes[KontaktUuid.Length + 4];
                    var naemspaceIdBytes = bytes.Skip(KontaktUuid.Length + 6).ToArray();

                    KontaktId = Encoding.UTF8.GetString(naemspaceIdBytes);
                    batteryLevel = batteryLevelBytes;
                    FirmwareVersion = $"{firmwareVersionBytes[0]}.{firmwareVersionBytes[1]}";
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                    // A parse failure marks the battery level as 0xFF, so it is neither retried
                    // nor reported.
                    if(BatteryLevel == null) batteryLevel = BatteryLevelNotApplicable;
                }

                try
                {
                    IBleDevice found = null;
                    // The device is paired with the Kontakt beacon whose RSSI is closest to its
                    // own. With no beacons seen, BeaconId becomes null.
                    foreach (var device in Scanner.Devices.Where(device => device.BleDeviceType == BleDeviceType.Kontakt))
                    {
            
                        if (found == null ||
                            Math.Abs(device.Rssi - Rssi) < Math.Abs(found.Rssi - Rssi))
                        {
                            found = device;
                        }
                    }
                    BeaconId = found?.Identifier;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                }

                // Only a real reading is sent to the logging service; the 0xFF marker is excluded.
                if (BatteryLevel != null && BatteryLevel != BatteryLevelNotApplicable)
                {
                    HttpLogger.Log(new KontaktBatteryLevelDto
                    {
                        KontaktId = KontaktId,
                        BeaconId = BeaconId,
                        BatteryLevel = BatteryLevel.Value,
                        FirmwareVersion = FirmwareVersion
                    });
                }
                Trace.WriteLine(string.Format("[ServiceData(len:{0})] [{1}]", bytes.Length, BitConverter.ToString(bytes)));
                Trace.WriteLine(string.Format("@@@[{0}][{1}][{2}]=[{3}]", KontaktId, BeaconId, FirmwareVersion, BatteryLevel));
            });
            return ret;
        }
    }
}
