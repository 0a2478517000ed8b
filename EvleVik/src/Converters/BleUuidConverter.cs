/*
 * Binding converter that turns any value whose string form parses as a Guid into the text from
 * Constants.UuidToMacAddress. Other values, including null, pass through unchanged, and converting
 * back throws NotSupportedException.
 */
using EvleVik.BLE.Utils;
using System;
using System.Globalization;
using Xamarin.Forms;
 
namespace EvleVik.Converters
{
    public class BleUuidConverter : IValueConverter
    {
        #region Methods

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parsed = Guid.TryParse(value?.ToString(), out Guid uuid);
            return parsed ? Constants.UuidToMacAddress(uuid) : value;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
