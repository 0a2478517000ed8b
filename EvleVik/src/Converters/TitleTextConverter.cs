using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// Writes group-box titles in title case ("device settings" gives "Device Settings"); words
    /// already in capitals, such as "GPS", stay as they are.
    /// </summary>
    public class TitleTextConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string text) || string.IsNullOrWhiteSpace(text))
                return value;

            return (culture ?? CultureInfo.CurrentCulture).TextInfo.ToTitleCase(text);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
