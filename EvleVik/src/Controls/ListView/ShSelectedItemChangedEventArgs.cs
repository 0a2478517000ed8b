/*
 * Carries the one item given to the constructor, unchanged and read-only, to SelectedItemChanged
 * handlers.
 */
using System;
using Xamarin.Forms;

namespace EvleVik.Controls.ListView
{
    public class ShSelectedItemChangedEventArgs : EventArgs
    {
        private readonly object _selectedItem;

        public virtual object SelectedItem => _selectedItem;

        public ShSelectedItemChangedEventArgs(object selectedItem)
        {
            _selectedItem = selectedItem;
        }
    }
}
