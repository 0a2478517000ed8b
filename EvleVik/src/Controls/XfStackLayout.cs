/*
 * Stack layout with a Focusable bindable flag that defaults to false, the opposite of XfLabel's
 * default. The wrapper only reads the stored value.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfStackLayout : StackLayout
    {
        public XfStackLayout()
        {
        }

        public static readonly BindableProperty FocusableProperty =
            BindableProperty.Create(
                nameof(Focusable),
                typeof(bool),
                typeof(XfStackLayout),
                false);

        public virtual bool Focusable
        {
            get => (bool) GetValue(FocusableProperty);
        }
    }
}
