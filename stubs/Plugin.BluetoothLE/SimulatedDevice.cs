// Stands in for Plugin.BluetoothLE's device and GATT objects: connection and characteristics of a simulated peripheral.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Plugin.BluetoothLE
{
    public class SimulatedDevice : IDevice
    {
        static readonly TimeSpan ConnectTime = TimeSpan.FromMilliseconds(150), DiscoverTime = TimeSpan.FromMilliseconds(30);
        readonly SimulatedAdapter _adapter;
        readonly BehaviorSubject<ConnectionStatus> _status = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        readonly List<SimulatedCharacteristic> _characteristics;

        internal SimulatedDevice(SimulatedAdapter adapter, Guid uuid, JObject record)
        {
            _adapter = adapter;
            Uuid = uuid;
            Record = record;
            _characteristics = (record["characteristics"] as JArray)?.OfType<JObject>()
                .Select(c => new SimulatedCharacteristic(this, c)).ToList() ?? new List<SimulatedCharacteristic>();
        }

        internal JObject Record { get; set; }
        internal string LogName => Name ?? (string)Record["localName"] ?? Uuid.ToString();
        internal IReadOnlyList<SimulatedCharacteristic> Characteristics => _characteristics;

        public Guid Uuid { get; }
        public string Name => (string)Record["name"];
        public ConnectionStatus Status => _status.Value;
        public bool IsConnected() => Status == ConnectionStatus.Connected;
        public IObservable<ConnectionStatus> WhenStatusChanged() => _status.DistinctUntilChanged();

        /// <summary>
        /// The config is ignored, so AutoConnect and AndroidConnectionPriority change nothing here.
        /// The plugin passes them to Android's GATT connect call.
        /// </summary>
        public void Connect(ConnectionConfig config = null)
        {
            lock (_status)
            {
                if (Status == ConnectionStatus.Connected || Status == ConnectionStatus.Connecting) return;
                _status.OnNext(ConnectionStatus.Connecting);
            }
            Observable.Timer(ConnectTime).Subscribe(_ =>
            {
                lock (_status)
                    if (Status == ConnectionStatus.Connecting && _adapter.Status == AdapterStatus.PoweredOn)
                        _status.OnNext(ConnectionStatus.Connected);
            });
        }

        public void CancelConnection()
        {
            lock (_status)
            {
                if (Status == ConnectionStatus.Disconnected) return;
                _characteristics.ForEach(c => c.IsNotifying = false);
                _status.OnNext(ConnectionStatus.Disconnected);
            }
        }

        public IObservable<IGattCharacteristic> WhenKnownCharacteristicsDiscovered(Guid serviceUuid, params Guid[] characteristicIds) =>
            _status.Where(s => s == ConnectionStatus.Connected)
                .Delay(DiscoverTime)
                .SelectMany(_ => _characteristics.Where(c => c.Service.Uuid == serviceUuid && characteristicIds.Contains(c.Uuid)).ToList());
    }

    class SimulatedService : IGattService
    {
        public SimulatedService(IDevice device, Guid uuid) { Device = device; Uuid = uuid; }
        public IDevice Device { get; }
        public Guid Uuid { get; }
    }

    /// <summary>
    /// A stored value. A write replaces it (printed on the host log) and notifies; "replyTo" names a characteristic
    /// that then gets the reply whose "replies" key is the longest prefix of the written hex (no "replies": an echo).
    /// </summary>
    public class SimulatedCharacteristic : IGattCharacteristic
    {
        static readonly TimeSpan OperationTime = TimeSpan.FromMilliseconds(20);
        readonly SimulatedDevice _device;
        readonly Subject<CharacteristicGattResult> _notifications = new Subject<CharacteristicGattResult>();
        readonly Guid? _replyTo;
        readonly JObject _replies;
        byte[] _value;

        internal SimulatedCharacteristic(SimulatedDevice device, JObject c)
        {
            _device = device;
            Service = new SimulatedService(device, Guid.Parse((string)c["serviceUuid"]));
            Uuid = Guid.Parse((string)c["uuid"]);
            _value = SimulatedAdapter.Hex((string)c["value"]);
            var props = c["properties"] is JArray a ? a.Select(t => (string)t) : ((string)c["properties"] ?? "read,write,notify").Split(',', ' ', '|');
            foreach (var p in props.Select(p => p.Trim().ToLowerInvariant()))
                Properties |= p == "read" ? CharacteristicProperties.Read : p == "write" ? CharacteristicProperties.Write
                    : p == "writewithoutresponse" ? CharacteristicProperties.WriteWithoutResponse : p == "notify" ? CharacteristicProperties.Notify
                    : p == "indicate" ? CharacteristicProperties.Indicate : CharacteristicProperties.None;
            if (Guid.TryParse((string)c["replyTo"], out var replyTo)) _replyTo = replyTo;
            _replies = c["replies"] as JObject;
        }

        public IGattService Service { get; }
        public Guid Uuid { get; }
        public CharacteristicProperties Properties { get; }
        public byte[] Value { get { lock (this) return _value.ToArray(); } }
        public bool IsNotifying { get; internal set; }

        public IObservable<CharacteristicGattResult> Read() => Operation(() =>
        {
            Require(CharacteristicProperties.Read, "read");
            return new CharacteristicGattResult(this, Value);
        });

        public IObservable<CharacteristicGattResult> Write(byte[] value) => Operation(() =>
        {
            Require(CharacteristicProperties.Write | CharacteristicProperties.WriteWithoutResponse, "written");
            var data = value?.ToArray() ?? new byte[0];
            DeviceFile.Log($"BLE write {_device.LogName} {Uuid} {SimulatedAdapter.Hex(data)}");
            Store(data);
            var target = _replyTo.HasValue ? _device.Characteristics.FirstOrDefault(c => c.Uuid == _replyTo.Value) : null;
            var reply = target == null ? null : Reply(SimulatedAdapter.Hex(data));
            if (reply != null) target.Store(reply);
            return new CharacteristicGattResult(this, data);
        });

        public IObservable<bool> EnableNotifications(bool useIndicationsIfAvailable = false) => Operation(() =>
        {
            Require(CharacteristicProperties.Notify | CharacteristicProperties.Indicate, "notifying");
            return IsNotifying = true;
        });

        public IObservable<bool> DisableNotifications() => Operation(() => { IsNotifying = false; return true; }, false);

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() => _notifications.AsObservable();

        void Store(byte[] data)
        {
            lock (this) _value = data;
            if (IsNotifying) _notifications.OnNext(new CharacteristicGattResult(this, data.ToArray()));
        }

        byte[] Reply(string written)
        {
            if (_replies == null) return SimulatedAdapter.Hex(written);
            var key = _replies.Properties().Select(p => p.Name)
                .Where(k => written.StartsWith(k.ToLowerInvariant(), StringComparison.Ordinal))
                .OrderByDescending(k => k.Length).FirstOrDefault();
            return key == null ? null : SimulatedAdapter.Hex((string)_replies[key]);
        }

        void Require(CharacteristicProperties any, string what)
        {
            if ((Properties & any) == 0) throw new InvalidOperationException($"Characteristic {Uuid} cannot be {what}");
        }

        IObservable<T> Operation<T>(Func<T> action, bool needsConnection = true) =>
            Observable.Timer(OperationTime).Select(_ =>
            {
                if (needsConnection && !_device.IsConnected()) throw new InvalidOperationException($"{_device.LogName} is not connected");
                return action();
            });
    }
}
