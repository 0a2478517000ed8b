namespace EvleVik.Models
{
    using System;

    /// <summary>
    /// Bindable item for check lists; setters notify only on a real change, with text compared
    /// ordinally (case-sensitive).
    /// </summary>
    public class XfCheckableItem:Prism.Mvvm.BindableBase
    {
        private string _text;
        private string _faIcon;
        private bool _isChecked;



        public virtual string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal)) return;

                SetProperty(ref _text, value);
            }
        }

        public virtual string FAIcon
        {
            get => _faIcon;
            set
            {
                if (string.Equals(_faIcon, value, StringComparison.Ordinal)) return;

                SetProperty(ref _faIcon, value);
            }
        }

        public virtual bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;

                SetProperty(ref _isChecked, value);
            }
        }
    }
}
