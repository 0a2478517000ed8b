using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Resources;
using EvleVik.Services.Common;
using SH.Shared.Transit;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.ViewModels.NearbyStations
{
    /// <summary>
    /// Lists GTFS stops near the device location; the first activation triggers one automatic
    /// refresh, later refreshes come only from RefreshCommand.
    /// </summary>
    public class NearbyStationsViewModel : StationsBaseViewModel
    {
        #region Fields

        private List<GtfsNearbyStopDto> _items;
        /// <summary>
        /// True only after a nearby-stop search completed; until then typing in the filter does not
        /// rebuild StopCollection.
        /// </summary>
        private bool _succeed;
        private string _filterText;
        private string _locationDisplay;
        private string _searchingResultDisplay;

        #endregion

        #region Properties

        public virtual string FilterText
        {
            get => _filterText;
            set
            {
                if (string.Equals(_filterText, value, StringComparison.Ordinal)) return;
                SetProperty(ref _filterText, value);
            }
        }

        public virtual string LocationDisplay
        {
            get => _locationDisplay;
            set
            {
                if (string.Equals(_locationDisplay, value, StringComparison.Ordinal)) return;
                SetProperty(ref _locationDisplay, value);
            }
        }

        public virtual string SearchingResultDisplay
        {
            get => _searchingResultDisplay;
            set
            {
                if (string.Equals(_searchingResultDisplay, value, StringComparison.Ordinal)) return;
                SetProperty(ref _searchingResultDisplay, value);
            }
        }

        public virtual DelegateCommand RefreshCommand { get; }

        public override string HelpText => string.Join(Environment.NewLine, Title, MyStrings.Title);

        #endregion

        public static class MyStrings
        {
            public static string Title => AppResources.NearbyStations_NearbyStations;
            public static string Searching => AppResources.NearbyStations_SearchingStations;
            public static string StationsAroundYou => AppResources.NearbyStations_StationsAroundYou;
        }

        public NearbyStationsViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            _items = new List<GtfsNearbyStopDto>();

            // Detached on the first activation, so the automatic load runs once per view model
            // instance.
            IsActiveChanged += OnceOnActiveChanged;
            // Exceptions are shown as a long alert instead of escaping the async lambda; the
            // command is disabled while IsBusy is set.
            RefreshCommand = new DelegateCommand(async () =>
            {
                try
                {
                    await RefreshAsync();
                }
                catch (Exception e)
                {
                    e.ToString().LongAlert();
                }
            }).ObservesCanExecute(() => IsNotBusy);
        }

        /// <summary>
        /// Every change of the two display strings also pops a toast, so assigning them the same
        /// text again shows nothing, because the setters skip equal values.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // Filtering always starts from the full _items list, so narrowing and widening the
            // text both work.
            if (args.PropertyName.Equals(nameof(FilterText)) && _succeed)
            {
                StopCollection = Filter(FilterText);
                SearchingResultDisplay = $"{StopCollection.Count} {MyStrings.StationsAroundYou}";
            }
            else if (args.PropertyName.Equals(nameof(LocationDisplay)))
            {
                LocationDisplay.ShortAlert();
            }
            else if (args.PropertyName.Equals(nameof(SearchingResultDisplay)))
            {
                SearchingResultDisplay.LongAlert();
            }
        }

        protected override async void OnExecuteToolsCommand()
        {
            await NavigationService.NavigateAsync("NearbyStationsPrefPage", TransitionType.SlideFromRight, null, null, true);
        }

        private void OnceOnActiveChanged(object sender, EventArgs eventArgs)
        {
            // Deactivation is ignored; the handler stays attached until the page becomes active.
            if (!IsActive) return;

            IsActiveChanged -= OnceOnActiveChanged;
            try
            {
                RefreshCommand.Execute();
            }
            catch (Exception e)
            {
                e.ToString()
                    .LongAlert();
            }
        }

        private async Task RefreshAsync()
        {
            try
            {
                IsBusy = true;
                // Cleared before FilterText is reset so that resetting it does not run the filter
                // over the old results.
                _succeed = false;
                LocationDisplay = string.Empty;
                SearchingResultDisplay = string.Empty;
                Location location = null;
                // A fresh list is assigned rather than cleared, so StopCollection never shares a
                // list with a previous result.
                _items = new List<GtfsNearbyStopDto>();
                FilterText = string.Empty;
                StopCollection = _items;

                try
                {
                    LocationDisplay = Translator.FindingYourLocation;
                    // The source is stored in FACancellationTokenSource so the search can be
                    // cancelled from outside while this block runs; it is disposed when the block
                    // ends.
                    using (var cancellationTokenSource = FACancellationTokenSource = new CancellationTokenSource())
                    {
                        location = await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Default, FACancellationTokenSource.Token);
                        // No location means no search; the busy flag is still cleared in finally.
                        if (location == null)
                            return;
                    }

                    var placemark = await location.GetPlacemarkAsync();
                    // Without a placemark the raw coordinates are shown, e.g. "Latitude:1.5.
                    // Longitude:2.5.".
                    LocationDisplay = placemark != null
                        ? placemark.GetAddress()
                        : $"Latitude:{location.Latitude}. Longitude:{location.Longitude}.";
                    if (placemark != null)
                        _transitService.Placemark = placemark;
                }
                catch (Exception e)
                {
                    LocationDisplay = e.Message;
                    return;
                }

                var featureNotAvailable = false;
                try
                {
                    SearchingResultDisplay = MyStrings.Searching;
                    using (var cancellationTokenSource = FACancellationTokenSource = new CancellationTokenSource())
                    {
                        var serviceResponse = await _transitService.GetNearbyStopsAsync(location, FACancellationTokenSource.Token);
                        _items = serviceResponse != null ? serviceResponse.Result : new List<GtfsNearbyStopDto>();
                        _serviceReq = serviceResponse?.ServiceReq;
                    }
                    // A copy is published so filtering never touches the list bound to the view.
                    StopCollection = _items.ToList();

                    // With zero stops the count is shown only when the service reports the feature
                    // available; otherwise the "searching" text stays.
                    if (StopCollection.Any() || _transitService.IsFeatureAvailable == true)
                        SearchingResultDisplay = $"{StopCollection.Count} {MyStrings.StationsAroundYou}";

                    _succeed = true;
                }
                catch (NotImplementedException)
                {
                    featureNotAvailable = true;
                }
                catch (Exception e)
                {
                    SearchingResultDisplay = e.Message;
                    return;
                }

                if (featureNotAvailable)
                {
                    SearchingResultDisplay = AppResources.Transit_FeatureNotAvailable;
                    await _transitService.DisplayFeatureNotAvailableAlertAsync(this);
                    // After the alert the page navigates away, since there is nothing to show.
                    NavigationCommand.Execute();
                }

                location = null;
            }
            catch (Exception e)
            {
                HandleLongTaskException(e, false);
            }
            finally
            {
                // Marshalled to the UI thread because the awaits above may resume elsewhere and
                // IsNotBusy drives the command state.
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            }
        }

        private ICollection<GtfsNearbyStopDto> Filter(string filterText)
        {
            // An empty or whitespace filter returns the unfiltered list itself.
            if (string.IsNullOrWhiteSpace(filterText))
                return _items;

            // Matching is case-insensitive substring search on name or code; stops with no Stop
            // are skipped.
            filterText = filterText.ToLowerInvariant();
            return _items
                .Where(dto =>
                    (dto.Stop != null && dto.Stop.StopName?.ToLowerInvariant().Contains(filterText) == true) ||
                    (dto.Stop != null && dto.Stop.StopCode?.ToLowerInvariant().Contains(filterText) == true))
                .ToList();
        }
    }
}
