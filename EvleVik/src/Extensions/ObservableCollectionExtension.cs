/*
 * Removes every item that matches a condition and returns how many were removed. Matches are first
 * copied to a list, so the collection is not changed while it is being enumerated. Each removal
 * raises its own change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvleVik.Extensions
{
    public static class ObservableCollectionExtension
    {
        #region Methods

        public static int RemoveAll<T>(this ObservableCollection<T> collection, Func<T, bool> condition)
        {
            var itemsToRemove = collection.Where(condition).ToList();

            foreach (var itemToRemove in itemsToRemove)
            {
                collection.Remove(itemToRemove);
            }

            return itemsToRemove.Count;
        }

        #endregion
    }
}
