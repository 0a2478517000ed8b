/*
 * Describes a discovered BLE device: its identity, signal-strength readings and filters, GPS
 * monitoring data, the service and characteristic GUIDs used to talk to it, and command building
 * per button. It extends IDisposableExtension, so callers can check IsDisposed before they use a
 * device. Scan results are passed in through Initialize and TrySet, and a signal value through
 * Refresh.
 */
using System;
using Plugin.BluetoothLE;
using EvleVik.BLE.Commands;
using EvleVik.BLE.GpsMonitoring;
using SH.Shared.Dto;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Threading;
using EvleVik.BLE.RssiAnalyzer;
using EvleVik.BLE.Utils;
using EvleVik.Extensions;

namespace EvleVik.BLE.Devices
{
    public interface IBleDevice : IDisposableExtension
    {
        BleDeviceType BleDeviceType { get; }

        bool IsKnownDevice { get; }

        IDevice BluetoothDevice { get; set; }

        Guid Uuid { get; set; }

        string BluetoothName { get; set; }

        string Identifier { get; }

        /// <summary>
        /// Rssi can be set while RawRssi is read-only, so the two values can differ.
        /// </summary>
        int Rssi { get; set; }

        int RawRssi { get; }

        int? RssiCalibration { get; }

        int? RssiIgnoredFilter { get; }

        /// <summary>
        /// Takes the reading to test as an argument instead of reading Rssi, so any value can be
        /// checked, not only the stored one.
        /// </summary>
        bool RssiIgnored(int rssi);
        
        DateTime DiscoveringTime { get; }
        
        DateTime? LastSeen { get; set; }

        GpsMonitorData GpsMonitorData { get; set; }

        Analyzer RssiAnalyzer { get; }

        string Description { get; }

        string FriendlyName { get; }

        string FullName { get; }

        Guid KnownService { get; }

        Guid CommandCharacteristic { get; }

        Guid ResultCharacteristic { get; }

        Guid NotifyCharacteristic { get; }

        bool IsPasswordSupported { get; }

        /// <summary>
        /// Password protection, command objects and raw payload bytes are each chosen by button id.
        /// </summary>
        bool IsPasswordProtected(ButtonCommand.Button buttonId);

        IBleCommand NewButtonCommand(ButtonCommand.Button buttonId);

        byte[] CommandData(ButtonCommand.Button buttonId);

        /// <summary>
        /// A SemaphoreSlim per device that callers can use to limit how many sends to this device
        /// run at once.
        /// </summary>
        SemaphoreSlim Semaphore { get; }

        bool FailedToSendCommand { get; set; }

        bool SendingCommand { get; }

        bool IsObsolete { get; set; }

        void Initialize(IScanResult scanResult);

        /// <summary>
        /// Unlike Initialize it returns a bool, so the caller learns whether the scan result was
        /// taken.
        /// </summary>
        bool TrySet(IScanResult scanResult);

        void Refresh(int rssi);

        void RaiseLastSeenChanged();

        bool IsGpsMonitored { get; }

        ShDeviceDto DeviceDto { get; }

        /// <summary>
        /// Tells whether DeviceDto has been filled in. ResolveShProperties returns its own bool
        /// asynchronously.
        /// </summary>
        bool DeviceDtoResolved { get; }

        Task<bool> ResolveShProperties();

        void DeviceDiscovered();

        bool IsEqualTo(IBleDevice device);
    }
}
