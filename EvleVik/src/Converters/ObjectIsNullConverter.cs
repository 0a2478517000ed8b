using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// True when the bound value is null.
    /// </summary>
    public class ObjectIsNullConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives true; every other value, even 0 or false, gives false.
            return value is null;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: any binding that writes back throws here.
            throw new NotSupportedException();
        }
    }
}
