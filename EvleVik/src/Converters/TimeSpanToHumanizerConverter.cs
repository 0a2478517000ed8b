using Humanizer;
using Humanizer.Localisation;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// Convert Timespan to humenized string.
    /// </summary>
    public class TimeSpanToHumanizerConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TimeSpan timeSpan))
            {
                return value;
            }

            // Under a minute the smallest unit is seconds, otherwise minutes, so 45 seconds shows
            // as seconds but 90 seconds shows only one minute.
            if (timeSpan < TimeSpan.FromMinutes(1))
            {
                return timeSpan.Humanize(minUnit: TimeUnit.Second);
            }

            return timeSpan.Humanize(minUnit: TimeUnit.Minute);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
