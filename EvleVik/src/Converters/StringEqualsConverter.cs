using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class StringEqualsConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string valueString = value?.ToString();
            valueString ??= string.Empty;
            // A Label parameter is compared by its Text, letting the target come from another
            // element; null on either side becomes empty.
            string parameterString = parameter is Label label ? label.Text : (parameter?.ToString() ?? string.Empty);

            // Ordinal comparison is case- and culture-sensitive, so "a" and "A" differ.
            return string.Equals(valueString, parameterString, StringComparison.Ordinal);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
