/*
 * Reads an object carried in a response header. The first value of the named header is
 * Base64-decoded, read as UTF-8 text and deserialized from JSON into T. A missing header gives
 * default(T), and malformed Base64 or JSON throws from Convert or JsonConvert.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace EvleVik.Extensions
{
    public static class HttpResponseMessageExtension
    {
        #region Methods

        public static T GetObjectFromHeaders<T>(this HttpResponseMessage response, string key)
        {
            if (!response.Headers.Contains(key))
            {
                return default;
            }

            var headersValue = response.Headers.GetValues(key).FirstOrDefault();
            return headersValue != null ? 
                JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(headersValue))) : 
                default;
        }

        #endregion
    }
}
