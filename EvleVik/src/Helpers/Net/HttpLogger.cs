using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SH.Shared.Dto;
using Serilog;

namespace EvleVik.Helpers.Net
{
    /// <summary>
    /// Sends each DTO as a JSON string to a separate logger endpoint, one Serilog pipeline per DTO
    /// type.
    /// </summary>
    public class HttpLogger : IHttpLogger
    {
        private readonly ILogger _eventLogger;
        private readonly ILogger _requestLogger;
        private readonly ILogger _kontaktBatteryLevelLogger;

        public HttpLogger()
        {
            // One client instance is shared by all three loggers.
            var httpClient = new HttpLoggerClient();
            var baseUrl = HttpService.BaseRestUrl + "/logger";

            _eventLogger = new LoggerConfiguration()
                .WriteTo.Http(baseUrl + "/log-events", queueLimitBytes: null, httpClient: httpClient)
                .CreateLogger();

            _requestLogger = new LoggerConfiguration()
                .WriteTo.Http(baseUrl + "/log-requests", queueLimitBytes: null, httpClient: httpClient)
                .CreateLogger();

            _kontaktBatteryLevelLogger = new LoggerConfiguration()
                .WriteTo.Http(baseUrl + "/log-kontakt-battery-levels", queueLimitBytes: null, httpClient: httpClient)
                .CreateLogger();
        }

        /// <summary>
        /// The DTO is serialized by hand and passed as the message text.
        /// </summary>
        public virtual void Log(ServiceLogDto logItem)
        {
            _eventLogger.Information(JsonConvert.SerializeObject(logItem));
        }

        public virtual void Log(ServiceReqDto logItem)
        {
            _requestLogger.Information(JsonConvert.SerializeObject(logItem));
        }

        public virtual void Log(KontaktBatteryLevelDto logItem)
        {
            _kontaktBatteryLevelLogger.Information(JsonConvert.SerializeObject(logItem));
        }
    }
}
