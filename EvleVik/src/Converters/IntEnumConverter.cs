/*
 * Two-way converter between an enum and its int value. Convert unboxes the enum to int, which
 * throws InvalidCastException when the enum's underlying type is not int. ConvertBack builds a
 * member of targetType from an int with Enum.ToObject. Input that doesn't match gives 0 in both
 * directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class IntEnumConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum)
            {
                return (int) value;
            }

            return 0;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int val)
            {
                return Enum.ToObject(targetType, val);
            }

            return 0;
        }

        #endregion
    }
}
