using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GoogleApi;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common.Enums;
using GoogleApi.Entities.Maps.Directions.Request;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.Favorites.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Essentials;
using Location = Xamarin.Essentials.Location;

namespace EvleVik.Features.Favorites.ViewModels
{
    public class FavoriteLocationBaseViewModel : ShBaseViewModel
    {
        private CancellationTokenSource _cancellationTokenSource;
        private Location _currentLocation;

        public FavoriteLocationBaseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Title = string.Empty;
        }

        public override void Destroy()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;

            base.Destroy();
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Pending work is cancelled on leaving, but the source is kept; it is disposed in
            // Destroy or by the next CancellationToken call.
            _cancellationTokenSource?.Cancel();

            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Each call cancels and disposes the previous source, so only the most recent operation
        /// keeps a live token.
        /// </summary>
        protected virtual CancellationToken CancellationToken()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();

            _cancellationTokenSource = new CancellationTokenSource();
            return _cancellationTokenSource.Token;
        }

        protected virtual async Task<Location> CurrentLocation(CancellationToken cancellationToken)
        {
            if (_currentLocation == null)
            {
                // The position is cached for the life of this view model, so later queries reuse
                // the first fix. When no fresh fix comes (the helper throws), the last known
                // position is used instead.
                try { _currentLocation = await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Default, cancellationToken); }
                catch (Exception) when (!cancellationToken.IsCancellationRequested) { }
                _currentLocation ??= await GeoLocatorHelper.GetLastKnownLocationAsync();
            }

            return _currentLocation ?? null;
        }

        public virtual async Task<bool> QueryDirectionAsync(FavoriteLocation favoriteLocation, CancellationToken cancellationToken)
        {
            var location = await CurrentLocation(cancellationToken);

            // With no current or last known position, no request is sent.
            if (location == null)
            {
                return false;
            }

            var directionRequest = new DirectionsRequest()
            {
                Origin = new GoogleApi.Entities.Maps.Common.Location(location.Latitude, location.Longitude),
                Destination = new GoogleApi.Entities.Maps.Common.Location(favoriteLocation.Latitude, favoriteLocation.Longitude),
                TravelMode = TravelMode.Driving
            };

            GoogleApiHelper.InitializeRequest(directionRequest);

            var response = await GoogleMaps.Directions.QueryAsync(directionRequest, cancellationToken);

            // A null response or any status other than Ok leaves the place unchanged and reports
            // failure.
            if (response == null || response.Status != Status.Ok)
            {
                return false;
            }

            // Metres summed over the steps of the first leg of the first route only; alternative
            // routes and later legs are ignored.
            var distance = response.Routes.First().Legs.First().Steps.Sum(s => s.Distance.Value);
            var duration = response.Routes.First().Legs.First().Steps.Sum(s => s.Duration.Value);

            // The route is summed in metres, so 12500 becomes 12.5 kilometres (miles with imperial
            // units, as the distance converter reads it).
            favoriteLocation.DistanceToLocation = Settings.KilometersOrMiles(distance);
            // The summed step durations are in seconds, so 1800 becomes a 30-minute TimeSpan.
            favoriteLocation.TimeToLocation = TimeSpan.FromSeconds(duration);

            return true;
        }

        protected virtual async Task<string> Rename(string name)
        {
            var result = await DisplayPromptAsync(AppResources.FavoriteLocationEdit_EnterName, null, AppResources.Dictionary_Ok, AppResources.Dictionary_Cancel, null, -1, null, name);

            return result;
        }
    }
}
