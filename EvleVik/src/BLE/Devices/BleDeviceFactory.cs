using System;
using System.Diagnostics;
using System.Linq;
using Plugin.BluetoothLE;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Xamarin.Forms.Internals;
using EvleVik.BLE.Utils;
using SH.Shared;
using EvleVik.BLE.Commands;
using EvleVik.BLE.Logger;
using static EvleVik.BLE.Commands.ButtonCommand;
using Prism.Ioc;
using Xamarin.Essentials;

namespace EvleVik.BLE.Devices
{
    /// <summary>
    /// Builds the typed device wrapper for a scan result. Rules are tried in order and the first
    /// match wins.
    /// </summary>
    public static class BleDeviceFactory
    {
        static readonly IBleLogger _logger = App.ContainerProvider.Resolve<IBleLogger>();

        public static IBleDevice BleDevice(IScanResult scanResult)
        {
            var isGeneralDiscoverable = false;
            var adv = BlePlugin.getAdvertisementData(scanResult, out isGeneralDiscoverable);
            var sName = scanResult.Device.Name;

            var serviceUuids = adv?.ServiceUuids;

            // The device name takes precedence. The advertised local name is used only when the
            // device reports no name of its own.
            sName = sName ?? (string.IsNullOrEmpty(BlePlugin.getAdvertisementData(scanResult, out bool isG)?.LocalName)
                ? scanResult.Device.Name
                : BlePlugin.getAdvertisementData(scanResult, out bool isGt)?.LocalName);

            IBleDevice device = null;
            if (device == null && serviceUuids != null)
            {
                // FirstOrDefault on a Guid sequence yields Guid.Empty when the uuid is absent, so
                // comparing with Guid.Empty tests whether the service is advertised.
                if (serviceUuids?.FirstOrDefault(guid => guid.Equals(BasedOnCH.AdvertisementServiceGuid)) != Guid.Empty)
                {
                    // Within the shared CH advertisement service, the name prefix picks the type:
                    // "CH" gives CallHear, any other "T" name gives TrafficLight.
                    if (sName != null && sName.StartsWith("CH"))
                    {
                        device = new CallHear();                        
                    }
                    else if (sName != null && sName.StartsWith("T")) {
                        device = new TrafficLight();
                    }
                    else
                    {
                        // A CH-service device with an unknown name falls back to the generic
                        // device and is logged.
                        device = new BleDevice();
                        device.Initialize(scanResult);
                        device.TrySet(scanResult);
                        _logger?.Log(BleLogContext.Scanner, device, "unrecognized call-hear device name");
                    }
                }
                else if (serviceUuids?.FirstOrDefault(guid => guid.Equals(PelvoNo.AdvertisementServiceGuid)) != Guid.Empty) device = new PelvoNo();
                else if (serviceUuids?.FirstOrDefault(guid => guid.Equals(Ptr600.AdvertisementServiceGuid)) != Guid.Empty) device = new Ptr600();
                else if (serviceUuids?.FirstOrDefault(guid => guid.Equals(Sh300.AdvertisementServiceGuid)) != Guid.Empty) device = new Sh300();
            }

            // The manufacturer-data check runs before the name check, so a result matching both
            // becomes a KontaktBeacon.
            if (device == null)
            {
                if (KontaktBeacon.IsKontaktDevice(scanResult)) device = new KontaktBeacon();
                else if (sName?.Equals("Kontakt") == true) device = new KontaktBle();
            }

            // The factory never returns null. Any result not matched above becomes a generic
            // BleDevice.
            if (device == null) device = new BleDevice();

            // Initialize runs before TrySet, because subclasses such as KontaktBeacon read their
            // identifiers from the advertisement in Initialize.
            if (device != null) device.Initialize(scanResult);
            if (device != null) device.TrySet(scanResult);

            Trace.WriteLine(string.Format("BleDeviceFactory.BleDevice: {0} is {1}.", sName, device.BleDeviceType));

            return device;
        }

        public static void TraceScanResult(string context, IScanResult scanResult)
        {
            // Every trace line carries this prefix so lines from one scan result can be grouped
            // between BEGIN and END.
            var markup = $"####{context}## { scanResult.Device.Name} = {Constants.UuidToMacAddress(scanResult.Device.Uuid)}";

            Trace.WriteLine(markup + " - BEGIN");
            Trace.WriteLine(string.Format("{0} - UUID: {1}", markup, scanResult.Device.Uuid));

            if (scanResult.AdvertisementData?.ManufacturerData != null)
            {
                var bytes = scanResult.AdvertisementData.ManufacturerData;
                Trace.WriteLine(string.Format("{0} [ManufacturerData({1})] [{2}]", markup, bytes.Length, BitConverter.ToString(bytes)));
            }

            scanResult.AdvertisementData?.ServiceData?.ForEach(bytes => { Trace.WriteLine(string.Format("{0} [ServiceData(len:{1})] [{2}]", markup, bytes.Length, BitConverter.ToString(bytes))); });
            scanResult.AdvertisementData?.ServiceUuids?.ForEach(guid => { Trace.WriteLine(string.Format("{0} [ServiceUuid:{1}]", markup, guid)); });

            Trace.WriteLine(markup + " - END");
        }
    }
}
