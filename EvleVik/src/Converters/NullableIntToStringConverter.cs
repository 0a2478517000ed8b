using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class NullableIntToStringConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int i))
            {
                return value;
            }

            return i.ToString();
        }

        /// <summary>
        /// Parsed text comes back as a decimal? for a decimal? target, else as an int?, for example
        /// "42" gives 42. Empty, null or unparsable text gives null.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = value as string;
            object result = null;

            if (int.TryParse(stringValue, out int intResult))
            {
                result = (targetType == typeof(decimal?))
                             ? new decimal?(intResult)
                             : new int?(intResult);
            }

            return result;
        }

        #endregion
    }
}
