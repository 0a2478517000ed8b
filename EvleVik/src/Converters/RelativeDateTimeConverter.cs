using Humanizer;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// Convert a timestamp to XXX minutes ago.
    /// </summary>
    public class RelativeDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// The culture is fixed once at type load from the setting, so changing the language later
        /// does not affect this converter.
        /// </summary>
        private static readonly CultureInfo EnUsCulture = new CultureInfo(Features.Settings.Models.Settings.Instance.CultureInfoName.Equals("he") ? "he" : "en-US", false);

        /// <summary>
        /// Shared by all instances; once set, every later DateTime shows as a long time string
        /// instead of a relative phrase.
        /// </summary>
        private static bool _humanizeBug = false;

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTime dateTime:
                    if (!_humanizeBug)
                    {
                        try
                        {
                            // The false argument tells Humanize the DateTime is local time rather
                            // than UTC.
                            return dateTime.Humanize(false, culture: EnUsCulture);
                        }
                        catch (ArgumentException)
                        {
                            // An ArgumentException disables humanizing without reporting it; other
                            // exceptions are reported to App Center first.
                            _humanizeBug = true;
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                            _humanizeBug = true;
                        }
                    }

                    return dateTime.ToLongTimeString();
                case DateTimeOffset dateTimeOffset:
                    // DateTimeOffset has no fallback, so an exception here reaches the binding.
                    return dateTimeOffset.Humanize(culture: EnUsCulture);
                default:
                    return value;
            }
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
