using System;
using Plugin.BluetoothLE;
using static System.Console;

namespace EvleVik.BLE.Utils
{
    public static class BlePlugin
    {
        /// <summary>
        /// Balanced scan mode with Android batching trades result latency for battery use; batched
        /// results may arrive in bursts.
        /// </summary>
        public static ScanConfig ScanConfig()
        {
            return new ScanConfig
            {
                ScanType           = BleScanType.Balanced,
                AndroidUseScanBatching = true
            };
        }

        public static ConnectionConfig ConnectionConfiguration()
        {
            return new ConnectionConfig
            {
                AndroidConnectionPriority = ConnectionPriority.Low,
            };
        }

        /// <summary>
        /// Reading AdvertisementData can throw inside the plugin, so it is wrapped; callers must
        /// check success before using the result, which is null on failure.
        /// </summary>
        public static IAdvertisementData getAdvertisementData(this IScanResult scanResult, out bool success)
        {
            // See https://github.com/aritchie/bluetoothle/issues/253
            try
            {
                // These reads are discarded; they force the plugin to parse the advertisement here
                // so any parsing exception is caught by this block.
                var serviceUuids      = scanResult.AdvertisementData?.ServiceUuids;
                var manufacturerData  = scanResult.AdvertisementData?.ManufacturerData;
                
                var advertisementData = scanResult.AdvertisementData;
                success               = true;
                
                return advertisementData;
            }
            catch (Exception e)
            {
                LogBlePluginInternalsException(scanResult, "IScanResult.AdvertisementData", e);

                success = false;
                return null;
            }
        }

        /// <summary>
        /// Logging must never throw, because it runs inside catch blocks; any failure while
        /// building the label is swallowed.
        /// </summary>
        public static void LogBlePluginInternalsException(IScanResult scanResult, string context, Exception exception)
        {
            try
            {
                // See https://github.com/aritchie/bluetoothle/issues/253

                var label = $"{scanResult.Device.Name}, {scanResult.Device.Uuid}, {Constants.UuidToMacAddress(scanResult.Device.Uuid)}";
                WriteLine($"{context}({label}): {exception.Message}");
                WriteLine($"===> {exception}");
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Tolerates a null device and swallows any exception from cancelling, so it can be called
        /// during teardown without guarding.
        /// </summary>
        public static void SafeCancelConnection(this IDevice bluetoothDevice)
        {
            try
            {
                bluetoothDevice?.CancelConnection();
            }
            catch
            {
                // ignored
            }
        }
    }
}
