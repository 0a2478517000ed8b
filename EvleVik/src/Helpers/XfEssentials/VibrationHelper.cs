using System;
using Xamarin.Essentials;

namespace EvleVik.Helpers.XfEssentials
{
    public static class VibrationHelper
    {
        /// <summary>
        /// Returns false instead of throwing when the device cannot vibrate or any other error
        /// occurs.
        /// </summary>
        public static bool TryVibrate()
        {
            try
            {
                Vibration.Vibrate();
            }
            catch (FeatureNotSupportedException)
            {
                // Not supported on device, star trek model or not fully implemented
                return false;
            }
            catch (Exception)
            {
                // Other error has occurred.
                return false;
            }

            return true;
        }
    }
}
