using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EvleVik.Extensions;
using EvleVik.Features.Technician.Helpers;
using EvleVik.Helpers.Net;
using SH.Shared;
using SH.Shared.Dto;

namespace EvleVik.Features.Technician.Services
{
    public class TechnicianService : HttpService, ITechnicianService
    {
        #region Helpers

        /// <summary>
        /// Builds a request against BaseRestUrl with the technician user name and device identifier
        /// from the session as headers; every endpoint in this class goes through it. The relative
        /// URL must not start with a slash, or the address will contain a double slash.
        /// </summary>
        private HttpRequestMessage HttpRequestObject(HttpMethod httpMethod, string relativeUrl,
            TechnicianSession session)
        {
            var uri = new Uri($"{BaseRestUrl}/{relativeUrl}");
            var httpRequestMessage = new HttpRequestMessage(httpMethod, uri);
            httpRequestMessage.Headers.Add("sh-technician", session.TechnicianUserName);
            httpRequestMessage.Headers.Add("sh-device-identifier", session.DeviceIdentifier);
            return httpRequestMessage;
        }

        /// <summary>
        /// Sends a write request and turns every failure into an exception, so a normal return
        /// means the server reported success.
        /// </summary>
        private async Task SendHttpRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var httpResponseMessage = await Client.SendAsync(request, cancellationToken);
            if (httpResponseMessage.IsSuccessStatusCode == false)
            {
                // A 401 is raised as UnauthorizedException before the body is read, so callers can
                // tell an expired or rejected session apart from other failures.
                if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized)
                    throw new UnauthorizedException();
                Exception response = null;
                try
                {
                    var json = await httpResponseMessage.Content.ReadAsStringAsync();
                    response = JsonConvert.DeserializeObject<Exception>(json);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                // Falls back to a generic exception carrying only the status code when the body is
                // empty, unparseable or deserializes to null; a parse failure is written to the
                // console and never replaces the HTTP error.
                throw response ?? new Exception($"response status-code: {httpResponseMessage.StatusCode}");
            }

            // A success status alone is not enough: the body must be an ShActionResult, and a
            // false Status turns into an exception carrying its ErrorMessage.
            var result =
                JsonConvert.DeserializeObject<ShActionResult>(await httpResponseMessage.Content.ReadAsStringAsync
                    ());
            if (result.Status == false)
                throw new Exception(result.ErrorMessage);
        }

        #endregion

        #region Methodes

        #region Device

        public virtual async Task<ShDeviceDto> SingleOrDefaultDeviceByIdentifierAsync(TechnicianSession session,
            string identifier, CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Get, $"technician/device/{identifier}", session);
            var httpResponseMessage = await Client.SendAsync(request, cancellationToken);
            if (httpResponseMessage.IsSuccessStatusCode == false)
            {
                switch (httpResponseMessage.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        throw new UnauthorizedException();
                    case HttpStatusCode.NotFound:
                        // A 404 means no device has this identifier and is returned as null rather
                        // than thrown; every other failure status still throws.
                        return null;
                    default:
                    {
                        var json = await httpResponseMessage.Content.ReadAsStringAsync();
                        // Unlike SendHttpRequestAsync, a body that fails to parse here escapes as
                        // the JSON exception itself instead of the status-code exception.
                        throw JsonConvert.DeserializeObject<Exception>(json) ??
                              new Exception($"response status-code: {httpResponseMessage.StatusCode}");
                    }
                }
            }

            // A successful lookup returns the device DTO directly, with no ShActionResult wrapper
            // to check.
            return JsonConvert.DeserializeObject<ShDeviceDto>(await httpResponseMessage.Content.ReadAsStringAsync());
        }

        public virtual async Task InsertDeviceAsync(TechnicianSession session,
            List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Post, "technician/device", session);
            request.Content = new FormUrlEncodedContent(nameValueCollection);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        public virtual async Task PatchDeviceAsync(TechnicianSession session, int id,
            List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken)
        {
            // Although the method is named Patch, it sends PUT. The form fields are sent as given.
            using var request = HttpRequestObject(HttpMethod.Put, $"technician/device/{id}", session);
            request.Content = new FormUrlEncodedContent(nameValueCollection);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        #endregion

        #region Device-Proximity

        public virtual async Task SetDeviceProximityParamsAsync(TechnicianSession session, int id,
            List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken)
        {
            using var request =
                HttpRequestObject(HttpMethod.Put, $"technician/device-proximity-params/{id}", session);
            request.Content = new FormUrlEncodedContent(nameValueCollection);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        #endregion

        #region Device-Data

        /// <summary>
        /// Builds the multipart body for device-data uploads, one text part per key/value pair
        /// followed by an optional file part.
        /// </summary>
        private static MultipartFormDataContent MultipartFormDataContentObject(
            IEnumerable<KeyValuePair<string, string>> nameValueCollection, Stream stream, string fileName)
        {
            var content = new MultipartFormDataContent();
            foreach (var keyValuePair in nameValueCollection)
            {
                // A null value is sent as an empty string so that the key still appears in the
                // form.
                content.Add(new StringContent(keyValuePair.Value ?? string.Empty), keyValuePair.Key);
            }

            if (stream != null)
                content.Add(new StreamContent(stream), "\"file\"", $"\"{fileName}\"");
            return content;
        }

        public virtual async Task InsertDeviceDataAsync(TechnicianSession session,
            List<KeyValuePair<string, string>> nameValueCollection, Stream stream, string fileName,
            CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Post, "technician/device-data", session);
            request.Content = MultipartFormDataContentObject(nameValueCollection, stream, fileName);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        public virtual async Task PatchDeviceDataAsync(TechnicianSession session, int id,
            List<KeyValuePair<string, string>> nameValueCollection, Stream stream, string fileName,
            CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Put, $"technician/device-data/{id}", session);
            request.Content = MultipartFormDataContentObject(nameValueCollection, stream, fileName);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        public virtual async Task DeleteDeviceDataAsync(TechnicianSession session, int id,
            CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Delete, $"technician/device-data/{id}", session);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        #endregion

        #region Poi

        public virtual async Task InsertPoiAsync(TechnicianSession session,
            List<KeyValuePair<string, string>> nameValueCollection, CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Post, "technician/poi", session);
            request.Content = new FormUrlEncodedContent(nameValueCollection);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        public virtual async Task DeletePoiAsync(TechnicianSession session, int id,
            CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Delete, $"technician/poi/{id}", session);
            await SendHttpRequestAsync(request, cancellationToken);
        }

        #endregion

        #region Rssi-Capture

        /// <summary>
        /// The whole capture list goes out in one POST as a JSON body.
        /// </summary>
        public virtual async Task LogRssiCapturesAsync(TechnicianSession session, List<RssiCaptureDto> captures,
            CancellationToken cancellationToken)
        {
            using var request = HttpRequestObject(HttpMethod.Post, "technician/rssi-captures", session);
            request.Content = captures.AsJson();
            await SendHttpRequestAsync(request, cancellationToken);
        }

        #endregion

        #endregion
    }
}
