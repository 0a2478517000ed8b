using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using EvleVik.Helpers;
using SH.Shared.Dto;

namespace EvleVik.Features.Cluster.Models
{
    /// <summary>
    /// This is the row state for one cluster device. It raises its own change notifications so the
    /// list updates without the view model doing it.
    /// </summary>
    public class ClusterMember : INotifyPropertyChanged
    {
        #region Fields

        private ShDeviceDto _dto;
        private bool _selected;
        private int _currentButtonIndex;
        public static readonly bool AlwaysConfirmCommandExecutionWhenDeviceUnreachable = true;
        /// <summary>
        /// Each member starts out asking for confirmation before commanding an unreachable device.
        /// </summary>
        private bool _confirmCommandExecutionWhenDeviceUnreachable = AlwaysConfirmCommandExecutionWhenDeviceUnreachable;

        #endregion

        public virtual event PropertyChangedEventHandler PropertyChanged;

        #region Properties, Indexers

        public virtual ShDeviceDto Dto
        {
            get => _dto;
            set
            {
                // A new Dto changes every derived text and flag, so all of the dependent
                // properties are announced along with Dto itself.
                if (Equals(_dto, value)) return;
                _dto = value;
                OnPropertyChanged(nameof(ShortDescription));
                OnPropertyChanged(nameof(AccessibilityName));
                OnPropertyChanged(nameof(LongDescription));
                OnPropertyChanged(nameof(CanBeNavigateTo));
                OnPropertyChanged(nameof(Dto));
            }
        }

        public virtual string ShortDescription => Dto?.ShortDescription;

        public virtual string LongDescription => Dto?.LongDescription;

        /// <summary>
        /// When one of the descriptions is null, Join leaves only the separator next to the other
        /// text. Trim strips that separator only if it is whitespace.
        /// </summary>
        public virtual string AccessibilityName => string.Join(XfConfig.AccessibilitySeparator, new[] {ShortDescription, LongDescription}).Trim();

        /// <summary>
        /// Only virtual devices with a location count. The short-circuit of &amp;&amp; keeps
        /// Dto.Location from being read when Dto is null.
        /// </summary>
        public virtual bool CanBeNavigateTo => (Dto?.IsVirtualDevice ?? false) && !(Dto.Location is null);

        public virtual bool ConfirmCommandExecutionWhenDeviceUnreachable
        {
            get => _confirmCommandExecutionWhenDeviceUnreachable;
            set
            {
                if (_confirmCommandExecutionWhenDeviceUnreachable == value) return;
                _confirmCommandExecutionWhenDeviceUnreachable = value;
                OnPropertyChanged(nameof(ConfirmCommandExecutionWhenDeviceUnreachable));
            }
        }

        public virtual bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value) return;
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        public virtual int CurrentButtonIndex
        {
            get => _currentButtonIndex;
            set
            {
                if (_currentButtonIndex == value) return;
                _currentButtonIndex = value;
                OnPropertyChanged(nameof(CurrentButtonIndex));
            }
        }

        #endregion

        /// <summary>
        /// Defaults to 1 when there is no Dto or it has no buttons. Otherwise it is the lowest
        /// ButtonIndex, which may be 0.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
        public virtual int FirstButtonIndex() =>
            Dto?.Buttons.Any() ?? false
                ? Dto.Buttons.Min(button => button.ButtonIndex)
                : 1;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
