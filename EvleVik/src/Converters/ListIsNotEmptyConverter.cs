/*
 * Yields true when the value is a non-generic IList with at least one element and false for an
 * empty one. Null and non-IList values pass through, so a null list gives null rather than false.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ListIsNotEmptyConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IList list ? list.Count > 0 : value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
