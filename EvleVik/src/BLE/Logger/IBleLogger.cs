/*
 * Describes the BLE log. Entries are kept in an observable collection for display, and each is
 * logged with a context, a device and a text. The log can be read back from the last session or
 * written to a file.
 */
using EvleVik.BLE.Devices;
using System.Collections.ObjectModel;

namespace EvleVik.BLE.Logger
{
    public interface IBleLogger
    {
        ObservableCollection<BleLogItem> LogItems { get; }

        void Init();

        void Log(BleLogContext context, IBleDevice bleDevice, string description);

        string ReadLastSessionLog();

        void WriteAll(string file);
    }
}
