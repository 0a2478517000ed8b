using System.Windows.Input;
using EvleVik.Controls;
using Xamarin.Forms;

namespace EvleVik.Views.BaseViews
{
    /// <summary>
    /// Base cell with a bindable long-press command. ViewModel casts BindingContext to T, so
    /// reading it throws when the context is a non-null value of another type.
    /// </summary>
    public class BaseListViewCell<T> : XfContainer
    {
        #region Properties
        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(BaseListViewCell<T>), null);

        public virtual ICommand LongPressCommand
        {
            get => (ICommand)GetValue(LongPressCommandProperty);
        }

        #endregion

        public virtual T ViewModel
        {
            get => (T) BindingContext;
        }
    }
}
