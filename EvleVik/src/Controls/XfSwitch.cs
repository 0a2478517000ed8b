/*
 * Switch carrying an AccessibilityText bindable string with no default given. It reads null until
 * a value is set through the bindable property.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfSwitch : Switch
    {
        public XfSwitch()
        {
        }

        public static readonly BindableProperty AccessibilityTextProperty =
            BindableProperty.Create(
                nameof(AccessibilityText),
                typeof(string),
                typeof(XfSwitch)
            );

        public virtual string AccessibilityText
        {
            get => (string) GetValue(AccessibilityTextProperty);
        }
    }
}
