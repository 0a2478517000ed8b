using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// Yields a bool only for a boxed int; any other value, including a long or double zero, passes
    /// through unchanged.
    /// </summary>
    public class NumberIsZeroConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int valueInt)
            {
                return valueInt == 0;
            }

            return value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
