using Prism.Mvvm;
using EvleVik.Converters;
using System.ComponentModel;

namespace SH.Shared.Dto
{
    public class ShNearbyDeviceDto : BindableBase
    {
        #region Fields

        private ShDeviceDto _device;
        private double _distance;
        private double _azimuth;

        #endregion

        #region Properties

        public virtual ShDeviceDto Device
        {
            get => _device;
            set
            {
                // Skipping equal values keeps SetProperty and the extra change notifications from
                // firing when nothing changed.
                if (Equals(_device, value)) return;

                SetProperty(ref _device, value);
                RaisePropertyChanged(nameof(AccessibilityName));
            }
        }
        public virtual double Distance
        {
            get => _distance;
            set
            {
                // Exact double comparison; any tiny change in a reading still triggers
                // notifications.
                if (_distance == value) return;

                SetProperty(ref _distance, value);
                RaisePropertyChanged(nameof(Direction));
                RaisePropertyChanged(nameof(AccessibilityName));
            }
        }

        public virtual double Azimuth
        {
            get => _azimuth;
            set
            {
                if (_azimuth == value) return;

                SetProperty(ref _azimuth, value);
                RaisePropertyChanged(nameof(Direction));
                RaisePropertyChanged(nameof(AccessibilityName));
            }
        }

        /// <summary>
        /// Distance and Azimuth raise Direction, and Device and Direction raise AccessibilityName,
        /// so a distance change reaches AccessibilityName through Direction as well as through the
        /// explicit raises in the setters.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            switch (args.PropertyName)
            {
                case nameof(Distance):
                case nameof(Azimuth):
                    RaisePropertyChanged(nameof(Direction));
                    break;
                case nameof(Device):
                case nameof(Direction):
                    RaisePropertyChanged(nameof(AccessibilityName));
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Distance text and an 8-point compass direction of Azimuth, joined as "distance -
        /// direction".
        /// </summary>
        public virtual string Direction
            => string.Format("{0} - {1}",
                               ToMetricConverter.Convert(Distance),
                               DegreesToCompassPointConverter.DegreesToCompassPoint(Azimuth, 8));

        /// <summary>
        /// Screen-reader label: the short description, then the direction on a new line; empty when
        /// there is no device.
        /// </summary>
        public virtual string AccessibilityName
            => Device is null
            ? string.Empty
            : Device.ShortDescription + System.Environment.NewLine + Direction;

#endregion

        #region Constructors

        public ShNearbyDeviceDto()
        {
        }

#endregion
    }
}
