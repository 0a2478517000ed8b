// Stands in for Plugin.BluetoothLE's CrossBleAdapter: a simulated radio whose peripherals are the device file's "peripherals".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Plugin.BluetoothLE
{
    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; set; } = new SimulatedAdapter();
    }

    /// <summary>Adapter status from the device file's "bluetooth"; scans advertise its "peripherals" about once a second.
    /// The file is read again when it changes, so a peripheral taken out of it falls silent.</summary>
    public class SimulatedAdapter : IAdapter
    {
        static readonly TimeSpan AdvertisingPeriod = TimeSpan.FromSeconds(1);
        readonly ConcurrentDictionary<Guid, SimulatedDevice> _devices = new ConcurrentDictionary<Guid, SimulatedDevice>();
        readonly Subject<Unit> _stopScan = new Subject<Unit>();
        readonly object _lock = new object();
        string _fileStatus;
        DateTime _fileTime;
        AdapterStatus? _set; // SetAdapterState's choice, until the device file's value changes

        public AdapterStatus Status
        {
            get
            {
                var time = File.Exists(DeviceFile.Path) ? File.GetLastWriteTimeUtc(DeviceFile.Path) : default;
                if (time != _fileTime) { _fileTime = time; DeviceFile.Reload(); }
                var file = DeviceFile.Get("bluetooth", "PoweredOn");
                lock (_lock)
                {
                    if (file != _fileStatus) { _fileStatus = file; _set = null; }
                    if (_set.HasValue) return _set.Value;
                }
                return Enum.TryParse(file, true, out AdapterStatus s) ? s : AdapterStatus.Unknown;
            }
        }

        public AdapterFeatures Features => AdapterFeatures.All;

        public IObservable<AdapterStatus> WhenStatusChanged() =>
            Observable.Defer(() => Observable.Return(Status))
                .Concat(Observable.Interval(AdvertisingPeriod).Select(_ => Status))
                .DistinctUntilChanged();

        public IObservable<IScanResult> Scan(ScanConfig config = null) => ScanWhile(config, _ => true);

        public IObservable<IScanResult> ScanInterval(TimeSpan scanTime, TimeSpan pauseTime, ScanConfig config = null)
        {
            var cycle = scanTime + pauseTime;
            return ScanWhile(config, t => cycle <= TimeSpan.Zero || t.Ticks % cycle.Ticks < scanTime.Ticks);
        }

        IObservable<IScanResult> ScanWhile(ScanConfig config, Func<TimeSpan, bool> active) => Observable.Defer(() =>
        {
            var clock = Stopwatch.StartNew();
            // Only ServiceUuids of the config is used here. ScanType and AndroidUseScanBatching
            // change nothing, while the plugin hands them to the Android scanner.
            var filter = config?.ServiceUuids ?? new List<Guid>();
            return Observable.Timer(TimeSpan.Zero, AdvertisingPeriod)
                .Where(_ => Status == AdapterStatus.PoweredOn && active(clock.Elapsed))
                .SelectMany(_ => Advertisements())
                .Where(r => filter.Count == 0 || r.AdvertisementData.ServiceUuids.Any(filter.Contains))
                .TakeUntil(_stopScan);
        });

        public void StopScan() => _stopScan.OnNext(Unit.Default);

        public bool CanControlAdapterState() => DeviceFile.Get("bluetoothControl", false);

        public void SetAdapterState(bool enable)
        {
            if (!CanControlAdapterState()) throw new InvalidOperationException("The adapter state cannot be changed by the app");
            _ = Status;
            lock (_lock) _set = enable ? AdapterStatus.PoweredOn : AdapterStatus.PoweredOff;
        }

        public void OpenSettings() => DeviceFile.Log("open: bluetooth settings");

        IEnumerable<IScanResult> Advertisements()
        {
            var list = new List<IScanResult>();
            if (!(DeviceFile.Root["peripherals"] is JArray peripherals)) return list;
            foreach (var p in peripherals.OfType<JObject>())
            {
                if (!Guid.TryParse((string)p["id"], out var id)) continue;
                var device = _devices.GetOrAdd(id, _ => new SimulatedDevice(this, id, p));
                device.Record = p;
                list.Add(new ScanResult(device, (int?)p["rssi"] ?? -70, new AdvertisementData(p)));
            }
            return list;
        }

        internal static byte[] Hex(string hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return new byte[0];
            var s = new string(hex.Where(Uri.IsHexDigit).ToArray());
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
        }

        internal static string Hex(byte[] bytes) => string.Concat((bytes ?? new byte[0]).Select(b => b.ToString("x2")));
    }

    class ScanResult : IScanResult
    {
        public ScanResult(IDevice device, int rssi, IAdvertisementData data) { Device = device; Rssi = rssi; AdvertisementData = data; }
        public IDevice Device { get; }
        public int Rssi { get; }
        public IAdvertisementData AdvertisementData { get; }
    }

    class AdvertisementData : IAdvertisementData
    {
        public AdvertisementData(JObject p)
        {
            LocalName = (string)p["localName"];
            var m = (string)p["manufacturerData"];
            ManufacturerData = string.IsNullOrWhiteSpace(m) ? null : SimulatedAdapter.Hex(m);
            ServiceData = (p["serviceData"] as JArray)?.Select(t => SimulatedAdapter.Hex((string)t)).ToList();
            ServiceUuids = (p["serviceUuids"] as JArray)?.Select(t => Guid.Parse((string)t)).ToArray() ?? new Guid[0];
            TxPower = (int?)p["txPower"] ?? 0;
        }
        public string LocalName { get; }
        public byte[] ManufacturerData { get; }
        public IEnumerable<byte[]> ServiceData { get; }
        public Guid[] ServiceUuids { get; }
        public int TxPower { get; }
    }
}
