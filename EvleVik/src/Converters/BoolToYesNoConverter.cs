/*
 * One-way converter that maps true to the fixed text "Yes" and false to "No", with no translation.
 * Non-bool values pass through unchanged, and ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class BoolToYesNoConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? "Yes" : "No";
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
