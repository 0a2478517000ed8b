using System;
using System.ComponentModel;

namespace SH.Shared.Transit.DriverConsole
{
    /// <summary>
    /// Booking state and display fields for a driver-console request; setters raise PropertyChanged
    /// only when the value actually changes.
    /// </summary>
    public class BookingRequest : INotifyPropertyChanged
    {
        private Guid _requestGuid = Guid.Empty;
        private BookingState _state;
        private string _stopCode;
        private string _stopName;
        private string _lineName;
        private string _destination;
        private string _vehicleRef;
        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual Guid RequestGuid
        {
            get => _requestGuid;
            set
            {
                // Assigning the same Guid raises no event, so rebinding an unchanged request
                // causes no UI refresh.
                if (_requestGuid == value) return;
                _requestGuid = value;
                OnPropertyChanged(nameof(RequestGuid));
            }
        }

        public virtual BookingState State
        {
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public virtual string StopCode
        {
            get => _stopCode;
            set
            {
                // string.Equals treats two nulls as equal and is ordinal, so a change of case
                // alone still counts as a change.
                if (string.Equals(_stopCode, value)) return;
                _stopCode = value;
                // StopLongName has no setter and no field, so its change is announced here;
                // without it bound views keep the old combined name.
                OnPropertyChanged(nameof(StopLongName));
                OnPropertyChanged(nameof(StopCode));
            }
        }

        public virtual string StopName
        {
            get => _stopName;
            set
            {
                if (string.Equals(_stopName, value)) return;
                _stopName = value;
                OnPropertyChanged(nameof(StopLongName));
                OnPropertyChanged(nameof(StopName));
            }
        }

        public virtual string LineName
        {
            get => _lineName;
            set
            {
                if (string.Equals(_lineName, value)) return;
                _lineName = value;
                // LineLongName is derived from LineName and Destination, so both setters must
                // raise it.
                OnPropertyChanged(nameof(LineLongName));
                OnPropertyChanged(nameof(LineName));
            }
        }

        public virtual string Destination
        {
            get => _destination;
            set
            {
                if (string.Equals(_destination, value)) return;
                _destination = value;
                OnPropertyChanged(nameof(LineLongName));
                OnPropertyChanged(nameof(Destination));
            }
        }


        public virtual string VehicleRef
        {
            get => _vehicleRef;
            set
            {
                if (string.Equals(_vehicleRef, value)) return;
                _vehicleRef = value;
                OnPropertyChanged(nameof(VehicleRef));
            }
        }


        /// <summary>
        /// Null parts join as empty text: StopName "Central" with StopCode null gives "Central-".
        /// </summary>
        public virtual string StopLongName => string.Join("-", StopName, StopCode);

        /// <summary>
        /// LineName "L1" with Destination "Airport" gives "L1-Airport".
        /// </summary>
        public virtual string LineLongName => string.Join("-", LineName, Destination);

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
