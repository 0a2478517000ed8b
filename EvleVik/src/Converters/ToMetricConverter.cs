using Humanizer;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers.Multilingual;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// Convert distance values to humanized strings in meters, or in yards and miles when imperial units are set.
    /// </summary>
    public class ToMetricConverter : IValueConverter
    {
        /// <summary>
        /// Value is taken as kilometres in metric mode but used directly as miles in imperial mode,
        /// with no conversion between the two.
        /// </summary>
        public static object Convert(double value)
        {
            if (Settings.Instance.ImperialUnits)
            {
                double miles = value;

                if (miles < 1)
                {
                    // Under a mile is shown in yards at 1760 per mile, e.g. 0.5 becomes 880 yards.
                    return $"{Math.Round(miles * 1760):F0} {Translator.Yards}";
                }

                return $"{miles} {Translator.Miles}";
            }

            // Kilometres times 1000 gives metres before metric formatting, e.g. 1.5 gives 1500 and
            // then a prefixed form.
            string text = (value * 1000).ToMetric(MetricNumeralFormats.WithSpace);

            // If Humanizer added a prefix ("2.5 k") the text is no longer a plain number; the metre
            // symbol completes it ("2.5 km").
            if (!double.TryParse(text, out _))
            {
                return text + "m";
            }

            return $"{text} {Translator.Meters}";
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double valueInt))
            {
                return value;
            }

            return Convert(valueInt);
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
