/*
 * One-way converter that renders a byte array as BitConverter's dash-separated hex pairs, for
 * example {0x0A, 0xFF} becomes "0A-FF". An empty array gives an empty string, and other values
 * pass through.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ByteArrayConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte[] byteArray)
            {
                return BitConverter.ToString(byteArray);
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
