/*
 * Negates int, double and float values, and other values pass through unchanged. For int.MinValue
 * the result stays int.MinValue, because int multiplication wraps in the default unchecked
 * context.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class NegativeNumberConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case int t:
                    return -1 * t;
                case double d:
                    return -1.0 * d;
                // -1.0 is a double, so the product is computed in double and a float input comes
                // back boxed as a double.
                case float f:
                    return -1.0 * f;
                default:
                    return value;
            }
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
