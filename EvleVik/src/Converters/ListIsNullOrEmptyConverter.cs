/*
 * Yields true for null or for an IList with no elements, and false for a non-empty list. Any other
 * non-null value is returned as is, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ListIsNullOrEmptyConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is null ? true : value is IList list ? list.Count == 0 : value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
