/*
 * Describes the app's BLE scanner. It keeps an observable list of devices, implements
 * INotifyPropertyChanged so bindings can follow its properties, and is driven through Init,
 * StartScanning, StopScanning, Pause and Resume.
 */
using System.Collections.ObjectModel;
using Plugin.BluetoothLE;
using EvleVik.BLE.Devices;
using System.Threading.Tasks;
using System.ComponentModel;

namespace EvleVik.BLE
{
    public interface IScanner : INotifyPropertyChanged
    {
        ObservableCollection<IBleDevice> Devices { get; }

        IBleDevice GetDeviceByIdentifier(string identifier);

        AdapterStatus BleStatus { get; set; }

        ScannerStatus ScannerStatus { get; }

        bool HasStartedScanningBefore { get; }

        int ScanningInterval { get; set; }

        bool RssiIgnoreFilter { get; set; }

        void Init();

        /// <summary>
        /// Only StartScanning returns a Task; the other control calls are void.
        /// </summary>
        Task StartScanning();

        void StopScanning();

        void Pause();

        void Resume();
    }
}
