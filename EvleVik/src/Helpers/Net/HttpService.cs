using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace EvleVik.Helpers.Net
{
    public class HttpService
    {
        public static string BaseUrl { get; } = Environment.GetEnvironmentVariable("EVLEVIK_BASE_URL") ?? "https://mobile-service.example";
        public static string BaseRestUrl { get; } = BaseUrl + "/api/mobile";

        /// <summary>
        /// Lazy so one shared HttpClient, with the connectivity-checking handler, is created on
        /// first use.
        /// </summary>
        private static readonly Lazy<HttpClient> _client = new Lazy<HttpClient>(() =>
        {
            var httpClient = new HttpClient(new HttpServiceHandler());

            // Header failures are reported to crash tracking and the client is returned without
            // them.
            try
            {
                HttpClientHelper.SetDefaultRequestHeaders(httpClient);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return httpClient;
        });

        public virtual HttpClient Client => _client.Value;

        public static bool HasInternetAccess => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// A non-success response throws the exception deserialized from the body, or a generic one
        /// naming the status code when the body deserializes to null.
        /// </summary>
        protected static async Task<T> DeserializeObject<T>(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw JsonConvert.DeserializeObject<Exception>(content) ??
                    new Exception($"response status-code: {response.StatusCode}");
            }

            var jsonRes = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(jsonRes);
        }
    }

    internal class HttpServiceHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // Fails fast with a localized exception when the device has no internet access, before
            // any request is sent.
            if (!HttpService.HasInternetAccess)
            {
                throw new NoInternetAccessException();
            }

            return base.SendAsync(request, cancellationToken);
        }
    }

    internal class NoInternetAccessException : Exception
    {
        public static string NoInternetAccessMessage { get; } = Resources.AppResources.Dictionary_NoInternetAccess;

        public NoInternetAccessException() : base(NoInternetAccessMessage)
        { }
    }
}
