using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ToDoubleConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return value;
            }

            // Parses with the current culture, not the binding culture, so the decimal separator
            // depends on device settings.
            if (double.TryParse(value.ToString(), out double doubleResult))
            {
                return doubleResult;
            }

            return value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only int and short targets are supported; any other target or a non-double value
            // throws.
            if (value is double doubleResult)
            {
                if (targetType == typeof(int))
                {
                    // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4, and
                    // throws OverflowException outside the int range.
                    return System.Convert.ToInt32(doubleResult);
                }

                if (targetType == typeof(short))
                {
                    return System.Convert.ToInt16(doubleResult);
                }
            }

            throw new NotImplementedException();
        }
    }
}
