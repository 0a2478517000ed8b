using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EvleVik.BLE.GpsMonitoring
{
    /// <summary>
    /// Per-device monitor state, reset on every registration.
    /// </summary>
    public class GpsMonitorData : System.ComponentModel.INotifyPropertyChanged
    {
        private long _samples;

        private double? _distanceToMe;

        private bool _isActive;

        public virtual event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public virtual long Samples
        {
            get => _samples;
            set
            {
                if (_samples == value)
                {
                    return;
                }

                _samples = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changes here raise no notification, unlike Samples and IsActive.
        /// </summary>
        public virtual double? DistanceToMe
        {
            get => _distanceToMe;
            set => _distanceToMe = value;
        }

        public virtual bool IsActive
        {
            get => _isActive;
            // Notifies only on a real change, so repeated fixes on the same side do not raise
            // events.
            set
            {
                if (_isActive == value)
                {
                    return;
                }

                _isActive = value;

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dwell timers; at most one is expected to be running once a state is settled.
        /// </summary>
        public virtual Stopwatch InsideActivationRegion { get; } = new Stopwatch();

        public virtual Stopwatch OutsideActivationRegion { get; } = new Stopwatch();

        protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
