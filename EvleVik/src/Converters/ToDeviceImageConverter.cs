using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvleVik.Converters
{
    public class ToDeviceImageConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int intValue))
            {
                return value;
            }

            // The int is cast to DeviceType unchecked; values with no matching member fall to
            // default and get the map marker.
            switch ((SH.Shared.Dto.ShDeviceDto.DeviceType)intValue)
            {
                // PelvoNo and Beacon share the ear icon.
                case SH.Shared.Dto.ShDeviceDto.DeviceType.PelvoNo:
                case SH.Shared.Dto.ShDeviceDto.DeviceType.Beacon:
                    return Helpers.FontAwesome.FAEar;
                case SH.Shared.Dto.ShDeviceDto.DeviceType.CallHear:
                    return Helpers.FontAwesome.FAUnlock;
                // Both station and bus devices share the bus icon.
                case SH.Shared.Dto.ShDeviceDto.DeviceType.PtrStation:
                case SH.Shared.Dto.ShDeviceDto.DeviceType.PtrBus:
                    return Helpers.FontAwesome.FABus;
                case SH.Shared.Dto.ShDeviceDto.DeviceType.TrafficLight:
                    return Helpers.FontAwesome.FATrafficLight;
                case SH.Shared.Dto.ShDeviceDto.DeviceType.Region:
                    return Helpers.FontAwesome.FAMapPin;
                case SH.Shared.Dto.ShDeviceDto.DeviceType.Unknown:
                default:
                    return Helpers.FontAwesome.FAMapMarkerAlt;
            }
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
