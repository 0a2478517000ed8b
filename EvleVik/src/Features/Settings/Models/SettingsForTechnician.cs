using System;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EvleVik.Features.Settings.Models
{
    /// <summary>
    /// Diagnostic options kept apart from the user settings and stored under their own preferences
    /// key.
    /// </summary>
    public class SettingsForTechnician : Prism.Mvvm.BindableBase
    {
        private static readonly Lazy<SettingsForTechnician> Lazy = new(GetFromPreferences);
        public static SettingsForTechnician Instance => Lazy.Value;

        private bool _verboseLogging;
        private bool _ignoreBeacons;
        private int _logSize = 512;
        private bool _summaryBleView;

        private SettingsForTechnician()
        {
        }

        public virtual int LogSize
        {
            get => _logSize;
            set
            {
                if (_logSize == value) return;
                SetProperty(ref _logSize, value);
            }
        }

        public virtual bool VerboseLogging
        {
            get => _verboseLogging;
            set
            {
                if (_verboseLogging == value) return;
                SetProperty(ref _verboseLogging, value);
            }
        }

        public virtual bool IgnoreBeacons
        {
            get => _ignoreBeacons;
            set
            {
                if (_ignoreBeacons == value) return;
                SetProperty(ref _ignoreBeacons, value);
            }
        }

        public virtual bool SummaryBleView
        {
            get => _summaryBleView;
            set
            {
                if (_summaryBleView == value) return;
                // The callback already raises DetailedView after a change, so this raises it a
                // second time.
                SetProperty(ref _summaryBleView, value, () => RaisePropertyChanged(nameof(DetailedView)));
                RaisePropertyChanged(nameof(DetailedView));
            }
        }

        /// <summary>
        /// Derived inverse of SummaryBleView; it is serialized too, but has no setter and is
        /// ignored when read back.
        /// </summary>
        public virtual bool DetailedView => !SummaryBleView;

        private static SettingsForTechnician GetFromPreferences()
        {
            try
            {
                // Missing stored data yields null, so defaults are used, including a LogSize of
                // 512.
                return JsonConvert.DeserializeObject<SettingsForTechnician>(Preferences.Get(nameof(SettingsForTechnician), string.Empty)) ?? new SettingsForTechnician();
            }
            catch (Exception e)
            {
                // A failed parse falls back to defaults and leaves the bad JSON stored until the
                // next save.
                Console.WriteLine(e);
                return new();
            }
        }

        /// <summary>
        /// Returns this so callers can chain a change with the save.
        /// </summary>
        public virtual SettingsForTechnician SetToPreferences()
        {
            var valueAsJson = JsonConvert.SerializeObject(this);
            Preferences.Set(nameof(SettingsForTechnician), valueAsJson);
            return this;
        }
    }
}
