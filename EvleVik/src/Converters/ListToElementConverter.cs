/*
 * Picks the element at the int index given as the converter parameter from an IList. For a
 * three-element list, index 2 gives its last element and index 3 gives null.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ListToElementConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without both a list and a boxed int parameter, the value passes through unchanged. A
            // parameter written as plain XAML text is a string, so the whole list comes back.
            if (!(value is IList list) || !(parameter is int position))
            {
                return value;
            }

            if (list.Count <= position)
            {
                return default;
            }

            return list[position];
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
