/*
 * One-way converter that shows a bool as the first character of its ToString text, a char such as
 * 'T' for true and 'F' for false, not a string. Any other value is returned as is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class BoolToShortFormatConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b.ToString()[0];
            }

            return value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
