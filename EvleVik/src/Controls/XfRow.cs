/*
 * Container laid out horizontally that keeps XfContainer's zero margin and padding.
 */
using Xamarin.Forms;

namespace EvleVik.Controls
{
    public class XfRow : XfContainer
    {
        public XfRow()
        {
            Orientation = StackOrientation.Horizontal;
        }
    }
}
