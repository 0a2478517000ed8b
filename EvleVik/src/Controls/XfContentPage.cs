/*
 * Content page exposing an overridable dummy accessibility element, null unless overridden.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfContentPage : ContentPage
    {
        public XfContentPage()
        {
        }

        public virtual VisualElement DummyAccessibilityElement => null;
    }
}
