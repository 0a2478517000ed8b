using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    /// <summary>
    /// True when all bound values are equal (Equals), e.g. the selected item and a row's item.
    /// Fewer than two values give false.
    /// </summary>
    public class ObjectsAreEqualConverter : IMultiValueConverter
    {
        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                return false;

            return values.Skip(1).All(value => Equals(values[0], value));
        }

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
