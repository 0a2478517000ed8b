/*
 * Adds nothing to ViewCell; the empty constructor keeps base defaults.
 */
using Xamarin.Forms;

namespace EvleVik.Controls.ListView
{
    public class ShListViewItem : ViewCell
    {
        public ShListViewItem()
        {
        }
    }
}
