/*
 * Label with a Focusable bindable flag that defaults to true. The wrapper only reads the value,
 * which is set through the bindable property.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfLabel : Label
    {
        public XfLabel()
        {
        }

        public static readonly BindableProperty FocusableProperty =
            BindableProperty.Create(
                nameof(Focusable),
                typeof(bool),
                typeof(XfLabel),
                true);

        public virtual bool Focusable
        {
            get => (bool) GetValue(FocusableProperty);
        }
    }
}
