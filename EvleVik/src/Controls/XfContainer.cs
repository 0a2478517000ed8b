/*
 * Stack layout that starts with zero margin and zero padding.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfContainer : StackLayout
    {
        public XfContainer()
        {
            Margin = 0;
            Padding = 0;
        }
    }
}
