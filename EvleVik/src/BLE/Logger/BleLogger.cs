using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using EvleVik.BLE.Devices;
using EvleVik.Features.Settings.Models;
using Xamarin.Essentials;
using static System.Console;

namespace EvleVik.BLE.Logger
{
    public class BleLogger : IBleLogger
    {
        public static string LocalFilePath { get; } = Path.Combine(FileSystem.CacheDirectory, "ble_log.txt");

        private readonly ObservableCollection<BleLogItem> _logItems = new ObservableCollection<BleLogItem>();

        private string _backupFilePath;

        public virtual ObservableCollection<BleLogItem> LogItems { get { return _logItems; } }

        /// <summary>
        /// Moves the previous session's log to a backup so ReadLastSessionLog can show it; if that
        /// fails, no backup is reported.
        /// </summary>
        public virtual void Init()
        {
            if (File.Exists(LocalFilePath))
            {
                try
                {
                    _backupFilePath = Path.Combine(FileSystem.CacheDirectory, "ble_log.bak");
                    // Overwrites the older backup, so only one previous session is kept.
                    File.Copy(LocalFilePath, _backupFilePath, true);
                    File.Delete(LocalFilePath);
                }
                catch (Exception e)
                {
                    WriteLine(e);
                    _backupFilePath = string.Empty;
                }
            }
        }

        /// <summary>
        /// Newest items go first in the on-screen list, while the file is appended oldest first;
        /// logging failures are swallowed.
        /// </summary>
        public virtual void Log(BleLogContext context, IBleDevice bleDevice, string description)
        {
            try
            {
                var item = new BleLogItem
                {
                    Context = context,
                    BleDevice = bleDevice != null ? bleDevice.FullName : string.Empty,
                    Description = description
                };

                var contents = new StringBuilder();
                AppendLogItem(contents, item);

                _logItems.Insert(0, item);

                File.AppendAllText(LocalFilePath, contents.ToString());

                // Only the in-memory list is capped by LogSize; the file keeps growing for the
                // whole session.
                while (_logItems.Count > SettingsForTechnician.Instance.LogSize)
                {
                    _logItems.RemoveAt(_logItems.Count - 1);
                }
            }
            catch (Exception e)
            {
                WriteLine(e);
            }
        }

        /// <summary>
        /// Empty when there was no earlier log or the backup failed; a read error from the file is
        /// not caught here.
        /// </summary>
        public virtual string ReadLastSessionLog()
        {
            return (string.IsNullOrEmpty(_backupFilePath)) ? string.Empty : File.ReadAllText(_backupFilePath);
        }

        public virtual void WriteAll(string file)
        {
            var contents = new StringBuilder();
            // Takes a snapshot because Log may change the collection while it is being written.
            foreach (var item in _logItems.ToArray())
            {
                AppendLogItem(contents, item);
            }

            File.WriteAllText(file, contents.ToString());
        }

        private static void AppendLogItem(StringBuilder contents, BleLogItem logItem)
        {
            contents.AppendLine($"{logItem.DateTime} - {logItem.Context}");
            contents.AppendLine(!string.IsNullOrEmpty(logItem.BleDevice) ? $"[{logItem.BleDevice}] {logItem.Description}" : $"{logItem.Description}");
            contents.AppendLine();
        }
    }
}
