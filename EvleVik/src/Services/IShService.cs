/*
 * Declares the app's server contract: a shared HttpClient, app message and config fetches, device
 * lookups by identifier, nearby devices for a location and settings, and the server build date.
 * Device lookups come as synchronous cached forms and an asynchronous form, with ClearCache
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EvleVik.Helpers.Net;
using EvleVik.Services;
using EvleVik.Services.Common;
using SH.Shared;
using SH.Shared.Dto;
using Xamarin.Essentials;

namespace EvleVik.Services
{
    public interface IShService
    {
        HttpClient Client { get; }

        string PrivacyPolicyUrl { get; }

        Task<AppMessage> GetAppMessage(ServiceReq serviceReq, CancellationToken cancellationToken = default);

        Task<Models.Dto.AppConfig> GetAppConfigAsync(CancellationToken cancellationToken = default);

        void ClearCache();

        ShDeviceDto FindCachedDeviceDtoByIdentifier(string identifier);

        /// <summary>
        /// Returns synchronously, unlike GetDevicesByIdentifierAsync, which yields the same
        /// ShDeviceResolver type inside a Task.
        /// </summary>
        ShDeviceResolver GetCachedDevicesByIdentifier(string identifier);

        /// <summary>
        /// Takes a serviceReqGuid, so each lookup carries a request identifier.
        /// </summary>
        Task<ShDeviceResolver> GetDevicesByIdentifierAsync(string identifier, Guid serviceReqGuid = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unlike the other async lookups, this takes no CancellationToken.
        /// </summary>
        Task<List<ShNearbyDeviceDto>> GetNearbyDevicesAsync(Location location, Features.Settings.Models.Settings settings);

        /// <summary>
        /// Takes no CancellationToken and gives the build date as a string, not a DateTime.
        /// </summary>
        Task<string> GetServerBuildDateAsync();
    }
    
}
