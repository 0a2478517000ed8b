using EvleVik.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvleVik.Models
{
    public class XfPickerItemsSource : List<KeyValuePair<string, object>>
    {

        public virtual void AddItem(string key, object value)
        {
            Add(new KeyValuePair<string, object>(key, value));
        }


        /// <summary>
        /// The cast yields null for a struct that is not an enum, so GetDescription then receives
        /// null.
        /// </summary>
        public virtual void AddEnumValue<T>(T @enum) where T : struct
        {
            AddItem((@enum as Enum).GetDescription(), @enum);
        }
    }


    public class XfObservablePickerItemsSource : ObservableRangeCollection<KeyValuePair<string, object>>
    {
        public virtual void AddItem(string key, object value)
        {
            Add(new KeyValuePair<string, object>(key, value));
        }
    }
}
