using Humanizer;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using EvleVik.BLE;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Logger;
using EvleVik.Extensions;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.Net;
using EvleVik.Models;
using EvleVik.Models.Dto;
using EvleVik.MonkeyCache.FileStore;
using EvleVik.Services.Common;
using SH.Shared;
using SH.Shared.Dto;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Services
{
    public class ShService : HttpService, IShService
    {
        const int MaxCacheSize = 5;

        public virtual string PrivacyPolicyUrl => BaseUrl + "/documents/pelvono_privacy_policy.htm";

        readonly List<KeyValuePair<string, ShDeviceResolver>> _cache = new List<KeyValuePair<string, ShDeviceResolver>>();
        readonly IBleLogger _logger = App.ContainerProvider.Resolve<IBleLogger>();

        public ShService()
        {
            // Any scanner start empties the resolver cache, so records are fetched anew for each
            // scan session.
            MessagingCenter.Subscribe<object>(this, "BleScannerStarted", (sender) =>
            {
                ClearCache();
            });
        }

        public static ServiceReq GetServiceReq(HttpResponseMessage response)
        {
            return new ServiceReq
            {
                Id = GetServiceReqId(response),
                Guid = GetServiceReqGuid(response)
            };
        }

        public static int? GetServiceReqId(HttpResponseMessage response)
        {
            // An absent or non-numeric value gives null.
            var value = response.Headers.TryGetValues("X-PelvoNo-Service-Req", out var values) ? values.FirstOrDefault() : null;
            return int.TryParse(value, out var parsedValue) ? (int?) parsedValue : null;
        }

        public static Guid GetServiceReqGuid(HttpResponseMessage response)
        {
            var value = response.Headers.TryGetValues("X-PelvoNo-Service-Req-Guid", out var values) ? values.FirstOrDefault() : null;
            // A missing or unparsable GUID value gives Guid.Empty instead of throwing.
            return Guid.TryParse(value, out var parsedValue) ? parsedValue : Guid.Empty;
        }

        public virtual async Task<AppMessage> GetAppMessage(ServiceReq serviceReq, CancellationToken cancellationToken)
        {
            var response = await Client.GetAsync(new Uri($"{BaseRestUrl}/home/hello"), cancellationToken);
            var appMessage = await DeserializeObject<AppMessage>(response);

            if (serviceReq != null)
            {
                serviceReq.Id = GetServiceReqId(response);
                serviceReq.Guid = GetServiceReqGuid(response);
            }

            return appMessage;
        }

        public virtual async Task<AppConfig> GetAppConfigAsync(CancellationToken cancellationToken = default)
        {
            var response = await Client.GetAsync(new Uri($"{BaseRestUrl}/app-config"), cancellationToken);

            // When the error body deserializes to an exception it is thrown as is; otherwise a
            // generic exception that carries the status code is thrown.
            if (!response.IsSuccessStatusCode)
                throw JsonConvert.DeserializeObject<Exception>(await response.Content.ReadAsStringAsync()) ??
                    new Exception($"response status-code: {response.StatusCode}");

            return JsonConvert.DeserializeObject<AppConfig>(await response.Content.ReadAsStringAsync());
        }

        public virtual void ClearCache()
        {
            _cache.Clear();
        }

        public virtual ShDeviceDto FindCachedDeviceDtoByIdentifier(string identifier)
        {
            // Iterates over a snapshot so the list can be changed while scanning; the first entry
            // whose key matches wins.
            foreach (var pair in _cache.ToArray())
            {
                if (!pair.Key.Equals(identifier)) continue;

                // Returns only the first device of the cached result, or null when that result
                // holds no devices.
                return pair.Value.Devices.FirstOrDefault();
            }

            return null;
        }

        public virtual ShDeviceResolver GetCachedDevicesByIdentifier(string identifier)
        {
            foreach (var pair in _cache.ToArray())
            {
                if (!pair.Key.Equals(identifier)) continue;

                // Removing and re-adding moves a hit to the end of the list, so the list stays in
                // least-recently-used order and the front entry is the one evicted first.
                _cache.Remove(pair);
                _cache.Add(pair);

                return pair.Value;
            }

            return null;
        }

        public virtual async Task<ShDeviceResolver> GetDevicesByIdentifierAsync(string identifier,
            Guid serviceReqGuid, CancellationToken cancellationToken)
        {
            // A cache hit returns without any server call, so no service request is recorded and
            // no location upload or prefetch happens for it.
            if (GetCachedDevicesByIdentifier(identifier) is { } cachedDevices)
                return cachedDevices;

            var requestUri = new Uri($"{BaseRestUrl}/devices/identifier/{identifier}?serviceReqGuid={serviceReqGuid}");

            var response = await Client.GetAsync(requestUri, cancellationToken);


            try
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    throw JsonConvert.DeserializeObject<Exception>(responseContent) ??
                        new Exception($"response status-code: {response.StatusCode}");

                var devices = JsonConvert.DeserializeObject<List<ShDeviceDto>>(responseContent);

                var resolverRequest = new ShDeviceResolver
                {
                    Identifier = identifier,
                    Devices = devices,
                    ServiceReq = GetServiceReq(response)
                };


                // For any clustered device, we need to also get the records for other nodes in the cluster

                if (resolverRequest.Devices is { })
                {
                    var clusteredDevice = resolverRequest.Devices.Where(device => device.ClusterMemberOf.Any());

                    foreach (var device in clusteredDevice)
                    {
                        // It's ok if some nodes don't have records...

                        foreach (var master in device.ClusterMemberOf)
                        {
                            var clusterMaster = master.ClusterMaster;
                            // A failing cluster request throws into the catch below, which logs
                            // it; the whole lookup then returns null and nothing is cached for
                            // this identifier.
                            var clusterMembers = await GetClusterMembersAsync(master.ClusterMaster.DevId, serviceReqGuid, cancellationToken);
                            clusterMaster.ClusterMembers = clusterMembers;
                            // Cluster members are prefetched in the background as well, with the
                            // nearby-area expansion enabled.
                            TryDownloadFiles(master.ClusterMaster.ClusterMembers, true, cancellationToken);
                        }
                    }


                    // Attempt to upload DEVICE location if needed

                    if (resolverRequest.ServiceReq.Id != null && (resolverRequest.Devices.Any() == false ||
                        resolverRequest.Devices.First() is { } dto && (dto.DevType == 3 || dto.DevLocationLatitude == null || dto.DevLocationLongitude == null)))
                    {
                        // The RSSI of the scanned device is sent along when the scanner still
                        // knows the identifier; without it the query string is empty.
                        await UpdateServiceReqLocationAsync(resolverRequest.ServiceReq.Id.Value, Scanner.GetDeviceByIdentifier(identifier), cancellationToken);
                    }
                }

                // Prefetch data

                TryDownloadFiles(resolverRequest.Devices, true, cancellationToken);


                // Cache the result

                _cache.Add(new KeyValuePair<string, ShDeviceResolver>(identifier, resolverRequest));

                // Evicts from the front, the least recently used entry, until at most MaxCacheSize
                // (5) identifiers remain; adding a sixth drops the oldest.
                while (_cache.Count > MaxCacheSize)
                    _cache.RemoveAt(0);


                return resolverRequest;
            }
            catch (Exception ex)
            {
                // Failures are reported with the identifier and the method returns null rather
                // than throwing.
                var properties = new Dictionary<string, string> { { "identifier", identifier } };

                Crashes.TrackError(ex, properties);
            }

            return null;
        }

        async Task<List<ShDeviceDto>> GetClusterMembersAsync(int masterDevId, Guid serviceReqGuid, CancellationToken cancellationToken)
        {
            var response = await Client.GetAsync(new Uri($"{BaseRestUrl}/devices/cluster/{masterDevId}?serviceReqGuid={serviceReqGuid}"), cancellationToken);
            var responseContent = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw JsonConvert.DeserializeObject<Exception>(responseContent) ??
                    new Exception($"response status-code: {response.StatusCode}");

            return JsonConvert.DeserializeObject<List<ShDeviceDto>>(responseContent);
        }

        public virtual async Task<List<ShNearbyDeviceDto>> GetNearbyDevicesAsync(Location location, Settings settings)
        {
            var radius = settings.NearbyRadius;
            var imperialUnits = settings.ImperialUnits;
            var includeClusterNodes = settings.ShowNearbyClusterNodes;
            var flattenRegions = settings.ShowNearbyFlatRegions && Account.Instance.IsAdministrator;

            return await ShNearbyDeviceDtos(location, radius, imperialUnits, includeClusterNodes, flattenRegions, false);
        }

        async Task<List<ShNearbyDeviceDto>> ShNearbyDeviceDtos(Location location, double nearbyRadius, bool imperialUnits,
            bool includeClusterNodes, bool flattenRegions, bool includeCachedDevicesOnly)
        {
            // Coordinates and radius are formatted with the invariant culture, so a device locale
            // with a decimal comma cannot corrupt the query.
            var requestUri = new Uri(BaseRestUrl +
                "/devices/nearby?latitude=" + location.Latitude.ToString(CultureInfo.InvariantCulture) +
                "&longitude=" + location.Longitude.ToString(CultureInfo.InvariantCulture) +
                "&radius=" + nearbyRadius.ToString(CultureInfo.InvariantCulture) +
                $"&imperialUnits={imperialUnits}" +
                $"&includeClusterNodes={includeClusterNodes}" +
                $"&flattenRegions={flattenRegions}" +
                $"&includeCachedDevicesOnly={includeCachedDevicesOnly}");

            var response = await Client.GetAsync(requestUri);

            // A failed status returns null instead of throwing; callers must handle a null list.
            if (!response.IsSuccessStatusCode)
                return null;

            return JsonConvert.DeserializeObject<List<ShNearbyDeviceDto>>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Verbose prefetch logging needs both the setting and an administrator account.
        /// </summary>
        static bool IsVerbose => Settings.Instance.VerboseBarrel && Account.Instance.IsAdministrator;

        void Verbose(IEnumerable<string> lines)
        {
            if (!IsVerbose) return;

            _logger?.Log(BleLogContext.Barrel, null, string.Join(" - ", lines));
        }

        static IScanner Scanner { get; } = App.ContainerProvider.Resolve<IScanner>();

        void TryDownloadFiles(IEnumerable<ShDeviceDto> devices, bool includeNearbyDevices, CancellationToken cancellationToken)
        {
            if (devices is null) return;

            foreach (var device in devices)
            {
                // Ignore the returned TASK on purpose (fire & forget)

                _ = Task.Run(async () =>
                {
                    await TryDownloadDeviceFilesAsync(device, includeNearbyDevices, cancellationToken);

                }, CancellationToken.None);
            }
        }

        async Task TryDownloadDeviceFilesAsync(ShDeviceDto deviceDto, bool includeNearbyDevices, CancellationToken cancellationToken)
        {
            // Prefetching needs the UseBarrel setting and a nonzero DevCaching value; DevCaching
            // is a number of days, so 7 keeps files for a week.
            if (Settings.Instance.UseBarrel && deviceDto.DevCaching != 0)

                try
                {
                    var language = XfLanguage.CurrentLangNameEnglish();
                    TimeSpan expireIn = TimeSpan.FromDays(deviceDto.DevCaching);
                    var hasFreshlyCachedData = false;

                    foreach (var button in deviceDto.Buttons)
                    {
                        var audioResource = button.AudioResource(language);
                        // Buttons with no audio in the current language, or with audio that has no
                        // URL, are skipped.
                        if (audioResource == null || !audioResource.HasUrl) continue;

                        var url = audioResource.Url;

                        try
                        {
                            // True means a new download happened; false means the cached copy has
                            // not yet expired.
                            bool result = await DownloadFileAsync(url, expireIn);

                            if (result)
                            {
                                Verbose(new string[] { deviceDto.ShortDescription, $"BUTTON {button.ButtonIndex}", $"Downloaded" });
                                hasFreshlyCachedData = true;
                            }
                            else
                            {
                                Verbose(new string[] { deviceDto.ShortDescription, $"BUTTON {button.ButtonIndex}", $"Already cached" });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed button is logged and reported, and the loop continues with
                            // the remaining buttons.
                            Verbose(new string[] { deviceDto.ShortDescription, $"BUTTON {button.ButtonIndex}", $"FAILED!" });

                            var properties = new Dictionary<string, string> { { "Url", url } };

                            Crashes.TrackError(ex, properties);
                        }
                    }


                    // Try to prefetch device's (if any) nearby devices as well (ONLY non-cached)

                    if (!includeNearbyDevices) return;
                    // The nearby-area prefetch runs only after at least one file was actually
                    // downloaded; devices whose files are all still cached stop here, which keeps
                    // the recursive prefetch from re-requesting the same area each time.
                    if (!hasFreshlyCachedData) return; // This is very critical, we don't want to cause Ddos attcack by calling this inside a loop.
                    if (!deviceDto.HasLocation) return;

                    // Cache the entire area if possible

                    if (AppSettings.Instance.DataCachingRadius > 0) try
                    {
                        // The radius setting is divided by 1000 before being sent as the nearby
                        // radius, so 2500 goes out as 2.5; imperialUnits is passed as false.
                        // Unless verbose logging is on, only devices the server marks for caching
                        // are requested.
                        var nearbyDevices = await ShNearbyDeviceDtos(deviceDto.Location,
                            AppSettings.Instance.DataCachingRadius / 1000d, false, true, true, !IsVerbose);

                        // The device that triggered the prefetch is excluded, so its files are not
                        // fetched a second time.
                        var devices = nearbyDevices.Select(dto => dto.Device).Where(dto => !dto.Identifier.Equals(deviceDto.Identifier));

                        foreach (var device in devices)
                        {
                            if (device.DevCaching == 0)
                            {
                                Verbose(new string[] { device.ShortDescription, "SKIPPED!" });

                                continue; // Device caching is disabled
                            }

                            // Recursion with includeNearbyDevices false: fetched neighbours
                            // download their own files but never fan out to their own neighbours,
                            // so the prefetch goes at most one area deep.
                            await TryDownloadDeviceFilesAsync(device.Identifier, false, cancellationToken);
                        }
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    Verbose(new string[] { deviceDto.ShortDescription, $"FAILED!" });

                    var properties = new Dictionary<string, string> { { "Url", deviceDto.ToJson() } };

                    Crashes.TrackError(ex, properties);
                }
            else
                Verbose(new string[] { deviceDto.ShortDescription, "SKIPPED!" });
        }

        async Task TryDownloadDeviceFilesAsync(string identifier, bool includeNearbyDevices, CancellationToken cancellationToken)
        {
            var requestUri = new Uri($"{BaseRestUrl}/devices/identifier/{identifier}");
            var response = await Client.GetAsync(requestUri, cancellationToken);

            try
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    var exception = JsonConvert.DeserializeObject<Exception>(responseContent) ??
                        new Exception($"response status-code: {response.StatusCode}");

                    var properties = new Dictionary<string, string> { { "identifier", identifier } };

                    Crashes.TrackError(exception, properties);

                    return;
                }

                var devices = JsonConvert.DeserializeObject<List<ShDeviceDto>>(responseContent);
                TryDownloadFiles(devices, includeNearbyDevices, cancellationToken);
            }
            catch { }
        }

        async Task<bool> UpdateServiceReqLocationAsync(int id, IBleDevice bleDevice, CancellationToken cancellationToken)
        {
            try
            {
                // A null location, with no fix available, ends the upload with false and no
                // request is sent.
                if ((Helpers.XfEssentials.GeoLocatorHelper.FakeLocation ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Low), cancellationToken)) is not {} location) return false;


                var queryString = new StringBuilder();
                if (bleDevice is not null) queryString.Append($"rssi={bleDevice.Rssi}");

                var requestUri = new Uri($"{BaseRestUrl}/home/request-location/{id}?{queryString}");
                var response = await Client.PutAsync(requestUri, location.AsJson(), cancellationToken);

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                // Any failure is reported and turned into false, so location upload never throws
                // to the caller.
                var properties = new Dictionary<string, string> { { "ServiceReq.ID", id.ToString() } };

                Crashes.TrackError(ex, properties);

                return false;
            }
        }

        public virtual async Task<JObject> GetAboutInfoAsync()
        {
            var requestUri = new Uri($"{BaseUrl}/api/about");

            try
            {
                var response = await Client.GetAsync(requestUri);

                if (!response.IsSuccessStatusCode)
                    return null;

                // The cast assumes the about body is a JSON object; any failure is reported and
                // gives null.
                return (JObject)JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
            }
            catch (Exception exception)
            {
                var properties = new Dictionary<string, string> { { "Url", requestUri?.ToString() } };

                Crashes.TrackError(exception, properties);

                return null;
            }
        }

        public virtual async Task<string> GetServerBuildDateAsync()
        {
            var about = await GetAboutInfoAsync();

            // Null when the about info is unavailable or has no BuildDate.
            return about?["BuildDate"]?.Value<string>();
        }

        static async Task<bool> DownloadFileAsync(string url, TimeSpan expireIn)
        {
            // A file is downloaded only when its cache entry is expired or missing, keyed by the
            // URL.
            if (!Barrel.Current.IsExpired(key: url))
                return false;

            await Barrel.Current.DownloadFileAsync(url, expireIn);

            return true;
        }
    }
}
