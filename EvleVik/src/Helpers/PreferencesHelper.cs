using System;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EvleVik.Helpers
{
    /// <summary>
    /// Keeps one T as JSON in Preferences under the key typeof(T).Name.
    /// </summary>
    public static class PreferencesHelper<T> where T : new()
    {
        public static string Key => typeof(T).Name;

        /// <summary>
        /// A missing or unreadable value gives a new T, so callers never get null.
        /// </summary>
        public static T GetFromPreferences()
        {
            try
            {
                var json = Preferences.Get(Key, string.Empty);
                if (!string.IsNullOrEmpty(json))
                {
                    var value = JsonConvert.DeserializeObject<T>(json);
                    if (value != null)
                        return value;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return new T();
        }

        /// <summary>
        /// Null removes the stored value.
        /// </summary>
        public static void SetToPreferences(T value)
        {
            // Setting a null string removes the key.
            Preferences.Set(Key, value == null ? null : JsonConvert.SerializeObject(value));
        }
    }
}
