/*
 * Transit lookups: nearby and favourite stops wrapped in ServiceResponse, next arrivals for a
 * stop, and a feature-availability flag with an alert helper for view models.
 */
using EvleVik.Features.Transit.Models;
using EvleVik.Services.Common;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Transit;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EvleVik.Features.Transit.Services
{
    public interface ITransitService
    {
        Placemark Placemark { get; set; }

        /// <summary>
        /// Nullable, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsFeatureAvailable { get; }

        Task DisplayFeatureNotAvailableAlertAsync(BaseViewModel viewModel);

        Task<ServiceResponse<List<GtfsNearbyStopDto>>> GetNearbyStopsAsync(Location location, CancellationToken cancellationToken);

        Task<ServiceResponse<List<GtfsNearbyStopDto>>> GetFavoritesStopsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// There are two overloads: this one takes the stop DTO, and the next takes only the stop
        /// code.
        /// </summary>
        Task<NextArrivalsResult> GetNextArrivalsAsync(GtfsStopDto stop, CancellationToken cancellationToken);

        Task<NextArrivalsResult> GetNextArrivalsAsync(string stopCode, CancellationToken cancellationToken);

        Task<int> DebugSignalR_OrderAsync(CancellationToken cancellationToken);
    }
}
