using System;
using System.Threading;
using System.Threading.Tasks;
using DryIoc.ImTools;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Shiny.Logging;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Features.Favorites.Models;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;

namespace EvleVik.Features.Maps.ViewModels
{
    public class DirectionsRequestViewModel : ShBaseViewModel
    {
        private string _nameOfPlace;
        private FavoriteLocation _currentLocation;
        private string _originPlace;
        private string _destinationPlace;
        private Location _origin;
        private Location _destination;
        private bool _showEmptyCollection;

        private readonly ObservableRangeCollection<FavoriteLocation> _itemCollection;
        private readonly ObservableRangeCollection<FavoriteLocation> _emptyCollection;

        public virtual FavoriteLocation CurrentLocation
        {
            get => _currentLocation;
            set
            {
                if (Equals(_currentLocation, value))
                {
                    return;
                }

                SetProperty(ref _currentLocation, value);
            }
        }

        public virtual string OriginPlace
        {
            get => _originPlace;
            set
            {
                if (string.Equals(_originPlace, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Any text change drops the previously chosen Origin, so directions stay disabled
                // until a suggestion is picked again. The callback runs only when the text really
                // changed.
                SetProperty(ref _originPlace, value, async () =>
                    {
                        Origin = null;
                        ShowEmptyCollection = false;
                        await GetPlacesAsync("OriginPlace");
                    }
                );
            }
        }

        public virtual string DestinationPlace
        {
            get => _destinationPlace;
            set
            {
                if (string.Equals(_destinationPlace, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _destinationPlace, value, async () =>
                    {
                        Destination = null;
                        ShowEmptyCollection = false;
                        await GetPlacesAsync("DestinationPlace");
                    }
                );
            }
        }

        public virtual Location Origin
        {
            get => _origin;
            set
            {
                if (Equals(_origin, value))
                {
                    return;
                }

                // CanExecuteDirectionsCommand depends on both points. Announcing its change lets
                // ObservesCanExecute re-evaluate GetDirectionsCommand.
                SetProperty(ref _origin, value, () => RaisePropertyChanged(nameof(CanExecuteDirectionsCommand)));
                OnPropertyChanged(nameof(CanExecuteDirectionsCommand));
            }
        }

        public virtual Location Destination
        {
            get => _destination;
            set
            {
                if (Equals(_destination, value))
                {
                    return;
                }

                SetProperty(ref _destination, value, () => RaisePropertyChanged(nameof(CanExecuteDirectionsCommand)));
                OnPropertyChanged(nameof(CanExecuteDirectionsCommand));
            }
        }

        public virtual bool ShowEmptyCollection
        {
            get => _showEmptyCollection;
            set
            {
                if (_showEmptyCollection == value)
                {
                    return;
                }

                // Items is computed from ShowEmptyCollection, so the view has to be told Items
                // changed whenever the flag flips.
                SetProperty(ref _showEmptyCollection, value, () => RaisePropertyChanged(nameof(Items)));
                OnPropertyChanged(nameof(Items));
            }
        }

        #region Properties

        /// <summary>
        /// ShowEmptyCollection swaps the bound collection instead of clearing _itemCollection. The
        /// last search results are therefore kept and reappear on the next keystroke.
        /// </summary>
        public virtual ObservableRangeCollection<FavoriteLocation> Items => ShowEmptyCollection ? _emptyCollection : _itemCollection;

        #endregion

        public DirectionsRequestViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService
        ) : base(navigationService, dialogService)
        {
            // The default is "OriginPlace", so a suggestion selected before any typing fills the
            // origin.
            _nameOfPlace = "OriginPlace";
            _itemCollection = new ObservableRangeCollection<FavoriteLocation>();
            _emptyCollection = new ObservableRangeCollection<FavoriteLocation>();

            Title = AppResources.Maps_GetDirections;

            _selectItemCommand = new DelegateCommand<FavoriteLocation>(ExecuteSelectItemCommand);

            // This routes a set-origin tap through SelectItemCommand. It fixes _nameOfPlace first,
            // because the shared handler reads it to decide which field to fill.
            _setOriginCommand = new DelegateCommand<FavoriteLocation>(location =>
            {
                _nameOfPlace = "OriginPlace";
                SelectItemCommand.Execute(location);
            });

            _setDestinationCommand = new DelegateCommand<FavoriteLocation>(location =>
            {
                _nameOfPlace = "DestinationPlace";
                SelectItemCommand.Execute(location);
            });

            _getDirectionsCommand = new DelegateCommand(async () => await ExecuteGetDirectionsCommandAsync())
                .ObservesCanExecute(() => CanExecuteDirectionsCommand);
        }

        /// <summary>
        /// This method is async void, so every exception is caught here rather than escaping. If no
        /// position is found, CurrentLocation keeps its previous value.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            using var cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // A locally owned token is passed in, and it is disposed when the method ends.
                var location = await GeoLocatorHelper.GetLocationAsync(default, cancellationTokenSource.Token);
                if (location != null)
                {
                    CurrentLocation = new FavoriteLocation
                    {
                        Name = "Your Location",
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        Address = await location.GetAddressAsync(),
                    };
                }
            }
            catch (Exception e)
            {
                global::Shiny.Logging.Log.Error(e.Message);
            }
        }

        /// <summary>
        /// A null argument is ignored, so neither point changes.
        /// </summary>
        private void ExecuteSelectItemCommand(FavoriteLocation arg)
        {
            if (arg is null)
            {
                return;
            }

            switch (_nameOfPlace)
            {
                case "OriginPlace":
                    // Order matters here. Setting OriginPlace runs its callback synchronously up
                    // to the first await, and that callback sets Origin to null and
                    // ShowEmptyCollection to false. Origin and ShowEmptyCollection must be
                    // assigned afterwards, or the chosen point would be wiped and the suggestion
                    // list would stay visible.
                    OriginPlace = arg.Address;
                    Origin = arg.ToXamLocation();
                    ShowEmptyCollection = true;
                    break;

                case "DestinationPlace":
                    // The same ordering applies as for the origin. DestinationPlace has to be set
                    // first because its callback clears Destination before Destination is assigned
                    // here.
                    DestinationPlace = arg.Address;
                    Destination = arg.ToXamLocation();
                    ShowEmptyCollection = true;
                    break;
            }
        }

        private async Task ExecuteGetDirectionsCommandAsync()
        {
            // The previous page reads these values through the keys "Origin" and "Destination", so
            // the key names must match on both sides.
            var parameters = new NavigationParameters
            {
                { "Origin", _origin },
                { "Destination", _destination },
            };

            await NavigationService.GoBackAsync(parameters);
        }

        private async Task GetPlacesAsync(string nameOfPlace)
        {
            // If _nameOfPlace matches neither case, the search runs with an empty string.
            var place = string.Empty;

            // This records which field the user last typed in, so a later tap on a suggestion
            // fills that same field in ExecuteSelectItemCommand.
            _nameOfPlace = nameOfPlace;
            switch (_nameOfPlace)
            {
                case "OriginPlace":
                    place = OriginPlace;
                    break;

                case "DestinationPlace":
                    place = DestinationPlace;
                    break;
            }
            
            try
            {
                // On failure, the previous suggestions remain in _itemCollection, and the error is
                // reported to the user.
                var items = await GoogleApiHelper.GetPlacesAsync(place);
                _itemCollection.ReplaceRange(items);
            }
            catch (Exception e)
            {
                HandleLongTaskException(e, true);
            }
        }

        public virtual DelegateCommand<FavoriteLocation> SelectItemCommand => _selectItemCommand;
        public virtual DelegateCommand<FavoriteLocation> SetOriginCommand => _setOriginCommand;
        public virtual DelegateCommand<FavoriteLocation> SetDestinationCommand => _setDestinationCommand;
        public virtual DelegateCommand GetDirectionsCommand => _getDirectionsCommand;

        /// <summary>
        /// Directions can be requested only once both an origin and a destination were picked from
        /// suggestions. Typed text alone never enables the command.
        /// </summary>
        public virtual bool CanExecuteDirectionsCommand => _origin is not null && _destination is not null;

        #region Fields

        private readonly DelegateCommand<FavoriteLocation> _selectItemCommand;
        private readonly DelegateCommand<FavoriteLocation> _setOriginCommand;
        private readonly DelegateCommand<FavoriteLocation> _setDestinationCommand;
        private readonly DelegateCommand _getDirectionsCommand;

        #endregion
    }
}
