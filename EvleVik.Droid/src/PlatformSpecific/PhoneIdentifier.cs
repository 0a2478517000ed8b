/*
 * Supplies the device's Android ID from secure settings, reading it once and caching it for later
 * calls.
 */
using Android.Provider;
using Android.Util;
using EvleVik.Helpers;
using Context = Android.App.Application;

namespace EvleVik.Droid.PlatformSpecific
{
    public class PhoneIdentifier : IPhoneIdentifier
    {
        private string _id = string.Empty;

        /// <inheritdoc />
        public string Id
        {
            get
            {
                // Once a non-blank value is cached, secure settings are not queried again.
                if (!string.IsNullOrWhiteSpace(_id))
                {
                    return _id;
                }

                if (string.IsNullOrWhiteSpace(_id) || _id == "unknown" || _id == "0")
                {
                    try
                    {
                        var context = Context.Context;
                        _id = Settings.Secure.GetString(context.ContentResolver, Settings.Secure.AndroidId);
                    }
                    catch (System.Exception ex)
                    {
                        // If reading fails, the field keeps its blank value, so the next read
                        // retries.
                        Log.Warn(nameof(PhoneIdentifier), $"Unable to get id: {ex}");
                    }
                }
                return _id;
            }
        }
    }
}
