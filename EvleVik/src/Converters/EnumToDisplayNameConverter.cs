/*
 * Converts an enum value to its display text through GetDescription. Null or non-enum input gives
 * null, not the input. ConvertBack returns the value unchanged, so a two-way binding writes back
 * whatever the target holds.
 */
using EvleVik.Extensions;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class EnumToDisplayNameConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Enum enumValue)
            {
                return enumValue.GetDescription() ?? (object) enumValue;
            }

            return null;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
