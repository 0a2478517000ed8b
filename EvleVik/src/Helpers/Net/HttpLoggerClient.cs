using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Configuration;
using Serilog.Sinks.Http;

namespace EvleVik.Helpers.Net
{
    /// <summary>
    /// HTTP client used by the Serilog HTTP sink; it only posts, with the app's default headers.
    /// </summary>
    public class HttpLoggerClient : IHttpClient, IDisposable
    {
        private readonly HttpClient _httpClient;

        public HttpLoggerClient()
        {
            _httpClient = new HttpClient();

            // A failure to set default headers is reported but not rethrown, so logging still
            // works without them.
            try
            {
                HttpClientHelper.SetDefaultRequestHeaders(_httpClient);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Configuration is ignored; the client is fully set up in the constructor.
        /// </summary>
        public virtual void Configure(IConfiguration configuration)
        { }

        public virtual Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream, CancellationToken cancellationToken)
        {
            var content = new StreamContent(contentStream) { Headers = { ContentType = new MediaTypeHeaderValue("application/json") } };
            return _httpClient.PostAsync(requestUri, content, cancellationToken);
        }
        public virtual void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
