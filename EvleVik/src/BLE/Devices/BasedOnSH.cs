using System;
using System.Diagnostics;
using Plugin.BluetoothLE;
using EvleVik.BLE.Utils;

namespace EvleVik.BLE.Devices
{
    public class BasedOnSH : BleDevice
    {
        private string? _identifier;
        
        public override BleDeviceType BleDeviceType => throw new NotImplementedException();
        
        public override string? Identifier
        {
            get => _identifier;
            set
            {
                // Ordinal equality skips the setter for an unchanged value.
                if (String.Equals(_identifier, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _identifier, value);
            }
        }

        public override void Initialize(IScanResult scanResult)
        {
            base.Initialize(scanResult);
            
            byte[]? manufacturerData =
                BlePlugin.getAdvertisementData(scanResult, out _)?.ManufacturerData;

            Trace.WriteLine("[SH:ManufacturerData]: " + (manufacturerData != null
                                ? BitConverter.ToString(manufacturerData)
                                : "None") + ".");

            // Manufacturer bytes become a lowercase hex string without dashes, e.g. 0A-FF gives
            // "0aff"; with no data the identifier is empty rather than null.
            Identifier = (manufacturerData != null
                             ? BitConverter.ToString(manufacturerData)
                             : String.Empty).Replace("-", String.Empty).ToLower();
        }
    }
}
