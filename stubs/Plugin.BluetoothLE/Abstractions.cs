// Stands in for Plugin.BluetoothLE's public types (adapter, scan results, devices, GATT) as the app uses them.
using System;
using System.Collections.Generic;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, Resetting, Unsupported, Unauthorized, PoweredOff, PoweredOn }
    public enum ConnectionStatus { Disconnected, Disconnecting, Connected, Connecting }
    public enum ConnectionPriority { Normal, High, Low }
    public enum BleScanType { Background, LowPowered, Balanced, LowLatency }
    [Flags] public enum AdapterFeatures { None = 0, ControlAdapterState = 1, OpenSettings = 2, ViewPairedDevices = 4, All = 7 }
    [Flags] public enum CharacteristicProperties { None = 0, Read = 2, WriteWithoutResponse = 4, Write = 8, Notify = 16, Indicate = 32 }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; } = BleScanType.Balanced;
        public bool AndroidUseScanBatching { get; set; }
        public List<Guid> ServiceUuids { get; set; } = new List<Guid>();
    }

    public class ConnectionConfig
    {
        public bool AutoConnect { get; set; } = true;
        public ConnectionPriority AndroidConnectionPriority { get; set; } = ConnectionPriority.Normal;
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        AdapterFeatures Features { get; }
        IObservable<AdapterStatus> WhenStatusChanged();
        IObservable<IScanResult> Scan(ScanConfig config = null);
        IObservable<IScanResult> ScanInterval(TimeSpan scanTime, TimeSpan pauseTime, ScanConfig config = null);
        void StopScan();
        bool CanControlAdapterState();
        void SetAdapterState(bool enable);
        void OpenSettings();
    }

    public interface IAdvertisementData
    {
        string LocalName { get; }
        byte[] ManufacturerData { get; }
        IEnumerable<byte[]> ServiceData { get; }
        Guid[] ServiceUuids { get; }
        int TxPower { get; }
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        int Rssi { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public interface IDevice
    {
        Guid Uuid { get; }
        string Name { get; }
        ConnectionStatus Status { get; }
        bool IsConnected();
        IObservable<ConnectionStatus> WhenStatusChanged();
        void Connect(ConnectionConfig config = null);
        void CancelConnection();
        IObservable<IGattCharacteristic> WhenKnownCharacteristicsDiscovered(Guid serviceUuid, params Guid[] characteristicIds);
    }

    public interface IGattService
    {
        IDevice Device { get; }
        Guid Uuid { get; }
    }

    public interface IGattCharacteristic
    {
        IGattService Service { get; }
        Guid Uuid { get; }
        CharacteristicProperties Properties { get; }
        byte[] Value { get; }
        bool IsNotifying { get; }
        IObservable<CharacteristicGattResult> Read();
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<bool> EnableNotifications(bool useIndicationsIfAvailable = false);
        IObservable<bool> DisableNotifications();
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }
        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }
}
