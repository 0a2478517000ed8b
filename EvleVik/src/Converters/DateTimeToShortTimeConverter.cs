/*
 * One-way converter that shows a DateTime as its short time string, which follows the current
 * thread culture rather than the culture argument. Non-DateTime values pass through, and
 * ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class DateTimeToShortTimeConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime)
            {
                return dateTime.ToShortTimeString();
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
