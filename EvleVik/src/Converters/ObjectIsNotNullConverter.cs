using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// True when the bound value is not null.
    /// </summary>
    public class ObjectIsNotNullConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives false; every other value, even 0 or false, gives true.
            return !(value is null);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a TwoWay or OneWayToSource binding throws here on write-back.
            throw new NotSupportedException();
        }
    }
}
