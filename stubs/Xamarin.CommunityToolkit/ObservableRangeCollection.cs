// Stand-in for Xamarin.CommunityToolkit's ObservableRangeCollection<T>: an ObservableCollection that adds,
// removes and replaces many items with one change notification.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection() { }
        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>Appends the items; Add raises one Add change with all of them, Reset raises a Reset.</summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();
            var added = collection.ToList();
            if (added.Count == 0) return;
            var start = Count;
            foreach (var item in added) Items.Add(item);
            if (notificationMode == NotifyCollectionChangedAction.Reset) RaiseReset();
            else Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, start));
        }

        /// <summary>Removes the items; Reset raises one Reset, Remove raises a Remove for each item removed.</summary>
        public void RemoveRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Reset)
        {
            CheckReentrancy();
            if (collection == null) return;
            var changed = false;
            foreach (var item in collection.ToList())
            {
                var index = Items.IndexOf(item);
                if (index < 0) continue;
                Items.RemoveAt(index);
                changed = true;
                if (notificationMode == NotifyCollectionChangedAction.Remove)
                    Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            }
            if (changed && notificationMode != NotifyCollectionChangedAction.Remove) RaiseReset();
        }

        /// <summary>Clears the collection and fills it with the items, raising one Reset.</summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            CheckReentrancy();
            var items = collection.ToList();
            if (Items.Count == 0 && items.Count == 0) return;
            Items.Clear();
            foreach (var item in items) Items.Add(item);
            RaiseReset();
        }

        void RaiseReset() => Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        void Raise(NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(e);
        }
    }
}
