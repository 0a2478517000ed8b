using EvleVik.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class PickerItemConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (!(parameter is Picker picker))
            {
                return value;
            }

            // Only a picker whose items are KeyValuePair<string, object> is mapped, so the foreach
            // cast below cannot fail.
            if (!picker.ItemsSource.TryListOfWhat(out Type type) || type != typeof(KeyValuePair<string, object>))
            {
                return value;
            }

            // The first pair whose Value equals the bound value wins; with duplicate values later
            // pairs are never selected.
            foreach (KeyValuePair<string, object> keyValuePair in picker.ItemsSource)
            {
                if (value.Equals(keyValuePair.Value))
                {
                    return keyValuePair;
                }
            }

            return value;
        }

        /// <summary>
        /// Unwraps the pair the picker selected back to its Value, mirroring Convert; anything else
        /// passes through.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is KeyValuePair<string, object> keyValuePair))
            {
                return value;
            }

            return keyValuePair.Value;
        }
    }
}
