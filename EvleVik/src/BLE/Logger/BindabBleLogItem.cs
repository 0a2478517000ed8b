using System;
using Prism.Mvvm;

namespace EvleVik.BLE.Logger
{
    /// <summary>
    /// Bindable variant of BleLogItem; setters return early on equal values so no change
    /// notification is raised.
    /// </summary>
    public class BindabBleLogItem : BindableBase
    {
        private DateTime _dateTime = DateTime.Now;
        public virtual DateTime DateTime
        {
            get => _dateTime;
            set
            {
                if (Equals(_dateTime, value)) return;
                SetProperty(ref _dateTime, value);
            }
        }

        private BleLogContext _context;
        public virtual BleLogContext Context
        {
            get => _context;
            set
            {
                if (_context == value) return;
                SetProperty(ref _context, value);
            }
        }

        private string _description = string.Empty;
        public virtual string Description
        {
            get => _description;
            set
            {
                // Ordinal comparison, so a case-only change still notifies.
                if (string.Equals(_description, value, StringComparison.Ordinal)) return;
                SetProperty(ref _description, value);
            }
        }
    }
}
