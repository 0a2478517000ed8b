using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GoogleApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using EvleVik.BLE.Devices;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Features.Maps.Common;
using EvleVik.Features.Maps.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using Plugin.Geolocator.Abstractions;
using Prism;
using Prism.Commands;
using Prism.Ioc;
using Prism.Navigation;
using Shiny;
using Prism.Services;
using GoogleApi.Entities.Common.Enums;
using GoogleApi.Entities.Maps.Common.Enums;
using GoogleApi.Entities.Maps.Common;
using GoogleApi.Entities.Maps.Directions.Request;
using GoogleApi.Entities.Maps.Directions.Response;
using Humanizer;
using Xamarin.CommunityToolkit.ObjectModel;
using EvleVik.Resources;
using Location = Xamarin.Essentials.Location;
using Position = Xamarin.Forms.Maps.Position;
using Distance = Xamarin.Forms.Maps.Distance;

namespace EvleVik.Features.Maps.ViewModels
{
    public class MapViewModel : ShBaseViewModel, IGpsListener
    {
        /// <summary>
        /// Static, so the choice outlives this view model. Destroy stores whether devices were
        /// showing, and the next OnNavigatedTo shows them again.
        /// </summary>
        private static bool ShowNearbyDevices;
        
        private readonly IGpsService GpsService = ((PrismApplicationBase)Application.Current).Container.Resolve<IGpsService>();
        private readonly XfPin _trackingPin = new XfPin { Label = "You are Here", Type = PinType.Place, Icon = XfPin.MarkerIcon.PegMan };

        private Location _mapCenter;
        private Location _lastKnownLocation;
        private List<XfPin> _nearbyPins;
        private List<XfCircle> _nearbyCircles;
        
        private Location _origin;
        public virtual Location Origin
        {
            get => _origin;
            set
            {
                if (Equals(_origin, value))
                {
                    return;
                }

                SetProperty(ref _origin, value);
            }
        }

        private Location _destination;
        public virtual Location Destination
        {
            get => _destination;
            set 
            {
                if (Equals(_destination, value))
                {
                    return;
                }

                SetProperty(ref _destination, value);
            }
        }

        private string _destinationLabel = "Destination";
        public virtual string DestinationLabel
        {
            get => _destinationLabel;
            set
            {
                if (string.Equals(_destinationLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _destinationLabel, value);
            }
        }
        
        private MapSpan _mapSpan;
        public virtual MapSpan MapSpan
        {
            get => _mapSpan;
            set
            {
                if (_mapSpan == value)
                {
                    return;
                }

                SetProperty(ref _mapSpan, value);
            }
        }
        
        private double? _mapRadius;
        public virtual double? MapRadius => _mapRadius;
        
        private XfRoute _route;
        public virtual XfRoute Route
        {
            get => _route;
            set
            {
                if (Equals(_route, value))
                {
                    return;
                }

                SetProperty(ref _route, value);
            }
        }
        
        private ObservableRangeCollection<XfPin> _pins = new ObservableRangeCollection<XfPin>();
        public virtual ObservableRangeCollection<XfPin> Pins => _pins;

        private ObservableRangeCollection<XfCircle> _circles = new ObservableRangeCollection<XfCircle>();
        public virtual ObservableRangeCollection<XfCircle> Circles => _circles;

        /// <summary>
        /// MapRadius stays null until FitMapBounds first finds a coordinate; until then every GPS
        /// fix fits the map, later only a fix outside the shown radius does.
        /// </summary>
        private bool AlwaysFitMapBounds => !MapRadius.HasValue;

        private double? _accuracy;
        public virtual double? Accuracy => _accuracy;
        
        private DateTime? _positionTimestamp;
        public virtual DateTime? PositionTimestamp => _positionTimestamp;
        
        /// <summary>
        /// This is true only when the list exists and holds at least one pin. An empty result is
        /// set back to null so the tools menu offers "Show" again.
        /// </summary>
        private bool ShowingNearbyDevices => _nearbyPins?.Any() == true;
        
        private readonly DelegateCommand _openMapCommand;
        public virtual DelegateCommand OpenMapCommand => _openMapCommand;

        public MapViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Title = AppResources.Maps_Title;
            
            // If there is no destination, the map opens at the user's last known location.
            _openMapCommand = new DelegateCommand(async () =>
            {
                var location = Destination 
                    ?? await GetLastKnownLocationAsync();
                
                OpenMap(null, location, true);
            });

            // The handler is removed in Destroy so the device collection stops holding this view
            // model.
            Scanner.Devices.CollectionChanged += Devices_CollectionChanged;
        }

        public override void Destroy()
        {
            Scanner.Devices.CollectionChanged -= Devices_CollectionChanged;

            // This is read before base.Destroy so the nearby state is captured while the lists
            // still exist.
            ShowNearbyDevices = ShowingNearbyDevices;
            
            base.Destroy();
        }

        protected override bool AlwaysAutoPlayAudio()
        {
            return true;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // This gives the tracking pin a position before the first GPS fix arrives, so
                // fitting and display have something to show.
                if (_trackingPin.Position.IsNullOrDefault())
                {
                    var location = await GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        _trackingPin.Position = location.ToXamarinMapsPosition();
                    }
                }

                // State from an earlier visit is cleared before reading the new parameters. A
                // missing parameter then leaves the value null rather than stale, and the pins
                // shrink to just the tracking pin.
                Origin = null;
                Destination = null;
                Route = null;
                Pins.ReplaceRange(new[] { _trackingPin });
                
                AutoInitialize<Location>(parameters, nameof(Origin));
                AutoInitialize<Location>(parameters, nameof(Destination));
                AutoInitialize<string>(parameters, nameof(DestinationLabel));
                
                if (Destination != null)
                {
                    // If no route comes back, the map falls back to fitting the user's own
                    // location.
                    var succeeded = await QueryDirectionAsync(CancellationToken.None);
                    if (!succeeded)
                    {
                        await FitMapBounds();
                    }
                }
                else
                {
                    await FitMapBounds();
                }

                // Nearby pins that this instance was already showing are put back on the map.
                if (ShowingNearbyDevices)
                {
                    Pins.AddRange(_nearbyPins, NotifyCollectionChangedAction.Add);
                }

                // This restores nearby devices that were showing when the previous instance was
                // destroyed, and skips loading if they are already shown.
                if (ShowNearbyDevices && !ShowingNearbyDevices)
                {
                    await ShowNearbyDevicesAsync();
                }
                
                // A GPS start failure is reported on its own, so it does not count as a crash of
                // the whole navigation.
                try
                {
                    await GpsService.StartListeningAsync(this);
                }
                catch (Exception ex)
                {
                    HandleLongTaskException(ex);
                }
            }
            catch (Exception ex)
            {
                HandleCrash(ex);
            }
        }

        public override async void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedFrom(parameters);

                try
                {
                    await GpsService.StopListeningAsync(this);
                }
                catch (Exception ex)
                {
                    HandleLongTaskException(ex);
                }
            }
            catch (Exception ex)
            {
                HandleCrash(ex);
            }
        }

        protected override void OnShDeviceChanged()
        {
            base.OnShDeviceChanged();

            if (_nearbyCircles?.Any() == true)
            {
                // Map element colours are changed on the UI thread because the device change may
                // be raised from elsewhere.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var circle in _nearbyCircles)
                    {
                        SetNearbyCircleFillColor(circle);
                    }
                });
            }
        }

        /// <summary>
        /// Position, accuracy and timestamp are stored before any refit, so FitMapBounds and
        /// GetLastKnownLocationAsync see the new fix.
        /// </summary>
        public virtual async void GeolocationChanged(Location location, PositionEventArgs e)
        {
            try
            {
                _lastKnownLocation = location;
                _trackingPin.Position = _lastKnownLocation.ToXamarinMapsPosition();
                _accuracy = e.Position.Accuracy;
                _positionTimestamp = e.Position.Timestamp.LocalDateTime;
                    
                if (AlwaysFitMapBounds)
                {
                    await FitMapBounds();
                }
                else if (_mapCenter != null && MapRadius > 0)
                {
                    if (Location.CalculateDistance(_mapCenter, _lastKnownLocation, DistanceUnits.Kilometers) > MapRadius.Value)
                    {
                        await FitMapBounds();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleCrash(ex);
            }
        }

        protected override async void OnExecuteToolsCommand()
        {
            try
            {
                var buttons = new List<IActionSheetButton>();
                
                var button = ActionSheetButton.CreateButton("Get Directions", async () => await NavigationService.NavigateAsync("DirectionsRequestPage", TransitionType.SlideFromRight));
                buttons.Add(button);

                if (ShowingNearbyDevices)
                {
                    button = ActionSheetButton.CreateButton($"Hide Nearby Devices ({_nearbyPins.Count} devices)", HideNearbyDevices);
                    buttons.Add(button);
                }
                else
                {
                    button = ActionSheetButton.CreateButton($"Show Nearby Devices ({Settings.NearbyRadius:F3} Km)", () => ShowNearbyDevicesAsync());
                    buttons.Add(button);
                }

                button = ActionSheetButton.CreateCancelButton("Close", () => { });
                buttons.Add(button);

                await DisplayActionSheetAsync("Admin Tools", buttons.ToArray());
            }
            catch (Exception ex)
            {
                HandleCrash(ex);
            }
        }

        private void Devices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_nearbyCircles?.Any() == true)
            {
                // The scanner list is copied on the UI thread so every circle is coloured against
                // the same snapshot.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var devices = Scanner.Devices.ToArray();
                    foreach (var circle in _nearbyCircles)
                    {
                        SetNearbyCircleStrokeColor(circle, devices);
                    }
                });
            }
        }

        /// <summary>
        /// This clears the route and destination pin first, so a failed query leaves only the
        /// tracking pin. It returns false when there is no origin or destination, when the status
        /// is not Ok, or when there are no routes or legs.
        /// </summary>
        private async Task<bool> QueryDirectionAsync(CancellationToken cancellationToken)
        {
            Route = null;
            Pins.ReplaceRange(new[] { _trackingPin });
            
            // Without an explicit origin, the route starts from the user's last known location.
            var origin = Origin ?? await GetLastKnownLocationAsync();
            if (origin == null || Destination == null)
            {
                return false;
            }

            var cmd = new DirectionsRequest
            {
                Key = "YOUR_GOOGLE_MAPS_API_KEY",
                Origin = origin.ToGoogleApiLocation(),
                Destination = Destination.ToGoogleApiLocation(),
                TravelMode = TravelMode.Driving,
            };

            var response = await GoogleMaps.Directions.QueryAsync(cmd, cancellationToken);
            if (response?.Status != Status.Ok)
            {
                return false;
            }

            if (!response.Routes.Any())
            {
                return false;
            }

            if (!response.Routes.First().Legs.Any())
            {
                return false; // No legs
            }

            // The destination pin uses the service's leg end point, which can differ from the
            // requested Destination.
            var endLocation = response.Routes.First().Legs.First().EndLocation;

            Pins.Add(
                new XfPin
                {
                    Label = DestinationLabel,
                    Type = PinType.Place,
                    Position = new Position(endLocation.Latitude, endLocation.Longitude),
                    Icon = XfPin.MarkerIcon.Destination,
                });

            var route = new XfRoute
            {
                StrokeColor = Color.Black,
                StrokeWidth = Device.RuntimePlatform == Device.iOS ? 8 : 12,
            };

            // Only the first route and its first leg are drawn. The step polylines are joined in
            // order into one path.
            foreach (var step in response.Routes.First().Legs.First().Steps)
            {
                foreach (var location in step.PolyLine.Line)
                {
                    route.Geopath.Add(new Position(location.Latitude, location.Longitude));
                }
            }

            // Step distances are in metres and durations in seconds. For example, steps of 1200 m
            // and 1300 m give 2.5 km, and steps of 90 s and 150 s give 4 minutes.
            var distance = response.Routes.First().Legs.First().Steps.Sum(s => s.Distance.Value);
            var duration = response.Routes.First().Legs.First().Steps.Sum(s => s.Duration.Value);

            route.DistanceToLocation = Settings.KilometersOrMiles(distance);
            route.TimeToLocation = TimeSpan.FromSeconds(duration);
            Route = route;

            // The map is fitted after Route is set, so the bounds cover the whole path.
            await FitMapBounds();
            
            return true;
        }

        /// <summary>
        /// The map is fitted to the route's points, or to the last known location when there is no
        /// route. If neither exists, the map centre is cleared and the span is left as it was.
        /// </summary>
        private async Task FitMapBounds()
        {
            var coordinates = Route != null ? Route.Geopath.ToList() : new List<Position>();
            if (!coordinates.Any())
            {
                var location = await GetLastKnownLocationAsync();
                if (location != null)
                {
                    coordinates.Add(location.ToXamarinMapsPosition());
                }
            }

            if (coordinates.Any())
            {
                var minLat = coordinates.Min(position => position.Latitude);
                var maximumLat = coordinates.Max(position => position.Latitude);
                var minLong = coordinates.Min(position => position.Longitude);
                var maximumLong = coordinates.Max(position => position.Longitude);

                // The centre is the midpoint of the bounding box. For example, latitudes 10 and 12
                // and longitudes 20 and 24 give a centre of (11, 22).
                _mapCenter = new Location((minLat + maximumLat) / 2, (minLong + maximumLong) / 2);
                if (coordinates.Count > 1)
                {
                    // The radius is half the box's diagonal in km, so a 3 km diagonal gives a 1.5
                    // km radius.
                    _mapRadius = Location.CalculateDistance(
                           new Location(minLat, minLong),
                           new Location(maximumLat, maximumLong),
                           DistanceUnits.Kilometers) / 2;
                }
                
                // A single point has no extent, so a 150 m radius is used when no radius has been
                // set.
                _mapRadius ??= 0.15d; // 150m
                MapSpan = MapSpan.FromCenterAndRadius(
                    _mapCenter.ToXamarinMapsPosition(), 
                    Distance.FromKilometers(_mapRadius.Value));
            }
            else
            {
                _mapCenter = null;
            }
        }
        
        private async Task ShowNearbyDevicesAsync()
        {
            // The lists are created only when absent. A previous empty result leaves
            // _nearbyCircles in place, and later devices are appended to it.
            if (_nearbyPins == null)
            {
                _nearbyPins = new List<XfPin>();
                _nearbyCircles = new List<XfCircle>();
            }

            try
            {
                try
                {
                    var location = await GetLastKnownLocationAsync();
                    var devices = await ShService.GetNearbyDevicesAsync(location, Settings);
                    
                    var shownDevices = Scanner.Devices.ToArray();
                    foreach (var nearbyDevice in devices)
                    {
                        // Devices with no known location cannot be placed and are skipped.
                        if (nearbyDevice.Device?.Location == null)                            
                        {
                            continue;
                        }
                        
                        var pin = new XfPin
                        {
                            Label = nearbyDevice.Device.ShortDescription,
                            Type = PinType.Place,
                            Position = nearbyDevice.Device.Location.ToXamarinMapsPosition(),
                            Icon = XfPin.MarkerIcon.Default,
                        };
                        
                        _nearbyPins.Add(pin);

                        // A circle is drawn only for devices with GPS monitoring enabled and a set
                        // activation radius.
                        if (nearbyDevice.Device.DevGpsMonitoring && 
                            nearbyDevice.Device.DevGpsActivationRadius != null)
                        {
                            var circle = new XfCircle
                            {
                                DeviceIdentifier = nearbyDevice.Device.Identifier,
                                Center = nearbyDevice.Device.Location.ToXamarinMapsPosition(),
                                Radius = new Distance(nearbyDevice.Device.DevGpsActivationRadius.Value),
                                StrokeWidth = 8,
                            };
                            
                            // The stroke reflects Bluetooth range at the time of loading.
                            // Devices_CollectionChanged and OnShDeviceChanged keep the colours
                            // current afterwards.
                            SetNearbyCircleStrokeColor(circle, shownDevices);
                            SetNearbyCircleFillColor(circle);
                            
                            _nearbyCircles.Add(circle);
                        }
                    }
                    
                    // The pins and circles are added to the bound collections in one batch, after
                    // the loop finishes.
                    Pins.AddRange(_nearbyPins, NotifyCollectionChangedAction.Add);
                    Circles.AddRange(_nearbyCircles, NotifyCollectionChangedAction.Add);
                    
                    // Message
                    ToastService.LongAlert($"{_nearbyPins.Count} {AppResources.FarDevices_DevicesAroundYou}");

                    // If no nearby pins added, do not show nearby
                    if (!_nearbyPins.Any())
                    {
                        // Setting the list to null marks the feature as not showing, so the menu
                        // offers to show devices again.
                        _nearbyPins = null;
                    }
                }
                catch (Exception ex)
                {
                    HandleLongTaskException(ex);
                    // A failed load is treated as not showing, even if some pins were already
                    // added to the list.
                    _nearbyPins = null;
                }
            }
            catch (Exception ex)
            {
                HandleCrash(ex);
            }
        }

        private void HideNearbyDevices()
        {
            if (_nearbyPins == null)
            {
                return;
            }
            
            // The exact same pin and circle instances that were added are removed, so the tracking
            // and destination pins stay.
            Pins.RemoveRange(_nearbyPins, NotifyCollectionChangedAction.Reset);
            Circles.RemoveRange(_nearbyCircles, NotifyCollectionChangedAction.Reset);
            _nearbyPins = null;
            _nearbyCircles = null;
        }

        private static void SetNearbyCircleStrokeColor(XfCircle circle, IEnumerable<IBleDevice> devices)
        {
            // The stroke is green when the device is among the scanner's current devices (in
            // Bluetooth range) and red otherwise. The 88 alpha keeps the map visible underneath.
            circle.StrokeColor = devices.FirstOrDefault(device => device.Identifier.Equals(circle.DeviceIdentifier)) != null
                ? Color.FromHex("#8800FF00") // Green
                : Color.FromHex("#88FF0000"); // Red
        }

        private static void SetNearbyCircleFillColor(XfCircle circle)
        {
            // Only the circle of the currently selected device gets a fill, which highlights it
            // among the others.
            circle.FillColor = circle.DeviceIdentifier.Equals(ShDevice.Current.Identifier) 
                ? Color.FromHex("#88C0CBFF")
                : Color.Default;
        }
        
        public virtual async Task<Location> GetLastKnownLocationAsync()
        {
            // A GPS fix received while listening is preferred over asking the platform again.
            return _lastKnownLocation ?? await GeoLocatorHelper.GetLastKnownLocationAsync();
        }
    }
}
