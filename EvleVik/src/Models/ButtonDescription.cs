/*
 * Bindable text for a button: short and long descriptions, an accessibility name and a phone
 * number. Description and SpeedDialButton are computed from these and re-announced when their
 * source changes.
 */
using System;

namespace EvleVik.Models
{
    public class ButtonDescription : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Fields start empty, not null, so bindings and comparisons see an empty string before any
        /// value is set.
        /// </summary>
        private string _shortDescription = string.Empty;

        private string _longDescription = string.Empty;

        private string _accessibilityName = string.Empty;

        private string _phone = string.Empty;


        /// <summary>
        /// Mirrors ShortDescription, which is why the ShortDescription setter also raises
        /// notifications for Description.
        /// </summary>
        public virtual string Description => ShortDescription;


        public virtual string ShortDescription
        {
            get => _shortDescription;
            set
            {
                if (string.Equals(_shortDescription, value)) return;

                SetProperty(ref _shortDescription, value, () => RaisePropertyChanged(nameof(Description)));

                RaisePropertyChanged(nameof(Description));
            }
        }

        public virtual string LongDescription
        {
            get => _longDescription;
            set
            {
                if (string.Equals(_longDescription, value)) return;

                SetProperty(ref _longDescription, value);
            }
        }

        public virtual string AccessibilityName
        {
            get => _accessibilityName;
            set
            {
                if (string.Equals(_accessibilityName, value)) return;

                SetProperty(ref _accessibilityName, value);
            }
        }

        public virtual string Phone
        {
            get => _phone;
            set
            {
                if (string.Equals(_phone, value)) return;

                SetProperty(ref _phone, value, () => RaisePropertyChanged(nameof(SpeedDialButton)));

                RaisePropertyChanged(nameof(SpeedDialButton));
            }
        }


        /// <summary>
        /// Uses IsNullOrWhiteSpace, so a Phone of only spaces does not make this a speed-dial
        /// button. The Phone setter re-announces this property.
        /// </summary>
        public virtual bool SpeedDialButton => !string.IsNullOrWhiteSpace(Phone);
    }
}
