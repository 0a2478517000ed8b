using SH.Shared.Transit;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EvleVik.Helpers.Net;
using EvleVik.Resources;
using Xamarin.Forms;
using EvleVik.Extensions;
using DryIoc;
using Xamarin.Essentials;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Services;
using EvleVik.Helpers;
using EvleVik.ViewModels.BaseViewModels;
using EvleVik.Services.Common;
using EvleVik.Features.Home.ViewModels;
using EvleVik.Features.Transit.Models;
namespace EvleVik.Features.Transit.Services
{
    /// <summary>
    /// Caches the user's placemark and whether transit is supported in that country; both reset to
    /// null when the fake GPS setting changes, so the next request looks the country up again.
    /// </summary>
    public class TransitService : HttpService, ITransitService
    {
        public virtual Placemark Placemark { get; set; }
        /// <summary>
        /// Null means not yet known; only a nearby or favourites response sets it, true on success
        /// and false on 501 Not Implemented.
        /// </summary>
        public virtual bool? IsFeatureAvailable { get; set; }
        private static EvleVik.Features.Settings.Models.Settings Settings => EvleVik.Features.Settings.Models.Settings.Instance;

        public TransitService()
        {
            // Clearing both values forces the next request to rebuild the placemark from the new
            // location instead of reusing the old country.
            MessagingCenter.Subscribe<object>(this, XfMessages.FakeGpsChanged, sender =>
            {
                Placemark = null;
                IsFeatureAvailable = null;
            });
        }

        public virtual async Task DisplayFeatureNotAvailableAlertAsync(BaseViewModel viewModel)
        {
            // Falls back to the bare title when no placemark has been resolved yet.
            await viewModel.DisplayAlertAsync($"{(Placemark != null ? $"{HomeViewModel.MyStrings.PublicTransport} - {Placemark.CountryName} ({Placemark.CountryCode})" : $"{HomeViewModel.MyStrings.PublicTransport}")}", AppResources.Transit_FeatureNotAvailable, "Close");
        }
        private async Task<HttpRequestMessage> HttpRequestObject(HttpMethod httpMethod, string relativeUrl)
        {
            Uri uri = new Uri($"{BaseRestUrl}/{relativeUrl}");
            // The placemark is resolved once and reused; if no last known location exists it stays
            // null and is retried on the next request.
            if (Placemark is null)
            {
                Xamarin.Essentials.Location location = await GeoLocatorHelper.GetLastKnownLocationAsync();
                if (location != null)
                {
                    Placemark = await location.GetPlacemarkAsync();
                }
            }
            var request = new HttpRequestMessage(httpMethod, uri);
            // The server reads the country from this header; an empty value is sent when the
            // country could not be resolved.
            request.Headers.Add("sh-country-code", Placemark != null ? Placemark.CountryCode : String.Empty);

            return request;
        }

        public virtual async Task<ServiceResponse<List<GtfsNearbyStopDto>>> GetNearbyStopsAsync(Xamarin.Essentials.Location location, CancellationToken cancellationToken)
        {
            string relativeUrl = FormattableString.Invariant($"transit/nearby?latitude={location.Latitude}&longitude={location.Longitude}&radius={Settings.TransitNearbyStopsRadius}&imperialUnits={Settings.ImperialUnits}");
            using (var request = await HttpRequestObject(HttpMethod.Get, relativeUrl))
            using (var response = await Client.SendAsync(request, cancellationToken))
            {
                // A 501 response means transit is unsupported in this country and is raised as
                // NotImplementedException; any other failure returns null, so callers must handle
                // both.
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotImplemented)
                    {
                        IsFeatureAvailable = false;
                        throw new NotImplementedException();
                    }
                    else
                        return null;
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                var deserializeObject = JsonConvert.DeserializeObject<List<GtfsNearbyStopDto>>(responseContent);

                IsFeatureAvailable = true;
                var serviceResponse = new ServiceResponse<List<GtfsNearbyStopDto>>
                {
                    ServiceReq = ShService.GetServiceReq(response),
                    Result = deserializeObject
                };
                return serviceResponse;
            }
        }

        /// <summary>
        /// Sends the stored favourite stop identifiers as a JSON body; an empty favourites list
        /// still makes the request.
        /// </summary>
        public virtual async Task<ServiceResponse<List<GtfsNearbyStopDto>>> GetFavoritesStopsAsync(CancellationToken cancellationToken)
        {
            string[] args = Settings.TransitFavorites.ToArray();
            string relativeUrl = "transit/favorites";
            // On iOS a GET with a body is sent as POST; both methods must be accepted by the
            // server for this route.
            using (var request = await HttpRequestObject(Device.RuntimePlatform == "iOS" ? HttpMethod.Post : HttpMethod.Get, relativeUrl)) //https://github.com/xamarin/Xamarin.Forms/issues/11325#issuecomment-822691251
            {
                request.Content = args.AsJson(); //we need to prevent the error 400 (bad request) caused by Xamarin.Forms bug https://github.com/xamarin/Xamarin.Forms/issues/11325
                using (var response = await Client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.StatusCode == HttpStatusCode.NotImplemented)
                        {
                            IsFeatureAvailable = false;
                            throw new NotImplementedException();
                        }
                        else
                            return null;
                    }

                    var responseContent = await response.Content.ReadAsStringAsync();
                    var deserializeObject = JsonConvert.DeserializeObject<List<GtfsNearbyStopDto>>(responseContent);
                    IsFeatureAvailable = true;
                    var serviceResponse = new ServiceResponse<List<GtfsNearbyStopDto>>
                    {
                        ServiceReq = ShService.GetServiceReq(response),
                        Result = deserializeObject
                    };
                    return serviceResponse;
                }
            }
        }

        public virtual async Task<NextArrivalsResult> GetNextArrivalsAsync(GtfsStopDto stop, CancellationToken cancellationToken)
            => await GetNextArrivalsAsync(stop, null, cancellationToken);

        public virtual async Task<NextArrivalsResult> GetNextArrivalsAsync(string stopCode, CancellationToken cancellationToken)
            => await GetNextArrivalsAsync(null, stopCode, cancellationToken);

        /// <summary>
        /// Exactly one of stop or stopCode is expected; with a stop object its code and id are
        /// used, otherwise stopCode fills both query values.
        /// </summary>
        private async Task<NextArrivalsResult> GetNextArrivalsAsync(GtfsStopDto stop, string stopCode, CancellationToken cancellationToken)
        {
            var stopByHeader = stop != null ? stop.StopCode : stopCode;
            var stopIdByHeader = stop != null ? stop.StopId : stopCode;
            // When only a code is given, the server is asked to return the stop itself, since the
            // caller has no stop object to attach.
            bool includeStop = stop is null;
            string relativeUrl = $"transit/next-arrivals-v2?monitoringRef={stopByHeader}&stopId={stopIdByHeader}&previewInterval={Settings.TransitPreviewInterval}&includeStop={includeStop}";
            using (var request = await HttpRequestObject(HttpMethod.Get, relativeUrl))
            using (var response = await Client.SendAsync(request, cancellationToken))
            {
                // Unlike the stop queries, a 501 here does not change IsFeatureAvailable.
                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotImplemented)
                    {
                        throw new NotImplementedException();
                    }
                    else
                        return null;
                }
                var responseContent = await response.Content.ReadAsStringAsync();
                var arrivalsResult = new NextArrivalsResult
                {
                    NextArrivals = JsonConvert.DeserializeObject<List<NextArrivalDto>>(responseContent),
                    IsFixedTimetables = response.Headers.TryGetValues("X-PelvoNo-Transit-Fixed-Timetables", out var values) && bool.TryParse(values.FirstOrDefault(), out var isFixedTimetables) && isFixedTimetables,
                };
                if (includeStop)
                    stop = response.GetObjectFromHeaders<GtfsStopDto>("X-PelvoNo-Transit-Stop");

                arrivalsResult.Stop = stop;
                // The body may deserialize to null, in which case the result has a stop but no
                // arrivals.
                if (arrivalsResult.NextArrivals != null)
                    foreach (var item in arrivalsResult.NextArrivals)
                    {
                        // Each arrival points back to the same stop so it can be shown without the
                        // parent result.
                        item.Stop = stop;
                    }

                return arrivalsResult;
            }
        }

        /// <summary>
        /// Returns 0 on any failure status, which callers cannot tell apart from a real order of 0.
        /// </summary>
        public virtual async Task<int> DebugSignalR_OrderAsync(CancellationToken cancellationToken)
        {
            string route = $"{BaseRestUrl}/transit/order";
            using (var request = new HttpRequestMessage(HttpMethod.Post, route))
            {
                request.Content = "sample-user".AsJson();
                using (var response = await Client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                        return default;

                    string responseContent = await response.Content.ReadAsStringAsync();
                    int order = JsonConvert.DeserializeObject<int>(responseContent);
                    return order;
                }
            }
        }
    }
}
