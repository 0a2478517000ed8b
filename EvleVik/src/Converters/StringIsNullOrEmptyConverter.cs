using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// True for null or an empty string; any other value is read through ToString.
    /// </summary>
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value?.ToString());
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
