using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.LightRail.Services;
using EvleVik.Helpers;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Transit.ObtenexLightRail;
using System;
using System.ComponentModel;
using System.Linq;

namespace EvleVik.Features.LightRail.ViewModels.Common
{
    /// <summary>
    /// Shared base for light rail pages: loads the line's routes once, keeps the selected route and
    /// stop, and reverses direction by switching to the other route.
    /// </summary>
    public class BaseLightRailViewModel : ShBaseViewModel
    {
        private ObtenexLineViewModel _lightRailLine;
        private ObtenexRouteViewModel _selectedRoute;
        private ObtenexStopViewModel _selectedStop;

        public BaseLightRailViewModel(ILightRailService lightRailService,
                                      INavigationService navigationService,
                                      IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            LightRailService = lightRailService;
            ChangeLineDirectionCommand = new DelegateCommand(ExecuteChangeLineDirectionCommand);
        }

        public virtual ObtenexLineViewModel LightRailLine
        {
            get => _lightRailLine;
            set
            {
                if (Equals(_lightRailLine, value)) return;
                // The callback raises SelectedRoute as well, so bindings that depend on the line
                // re-read the route after the line changes.
                SetProperty(ref _lightRailLine, value, () => { RaisePropertyChanged(nameof(SelectedRoute)); });
            }
        }

        public virtual ObtenexRouteViewModel SelectedRoute
        {
            get => _selectedRoute;
            set
            {
                if (Equals(_selectedRoute, value)) return;
                SetProperty(ref _selectedRoute, value);
            }
        }

        public virtual ObtenexStopViewModel SelectedStop
        {
            get => _selectedStop;
            set
            {
                if (Equals(_selectedStop, value)) return;
                SetProperty(ref _selectedStop, value);
            }
        }

        public virtual DelegateCommand ChangeLineDirectionCommand { get; }
        protected virtual ILightRailService LightRailService { get; }

        /// <summary>
        /// async void: exceptions from the load are caught here, since the caller cannot observe
        /// them. A null result leaves LightRailLine null, and OnNavigatedTo then does nothing.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                var dtos = await LightRailService.GetRoutesAsync();
                if (dtos == null) return;

                LightRailLine = new ObtenexLineViewModel(dtos);
                // Defaults to the first route; an empty route list leaves it null.
                SelectedRoute = LightRailLine.Routes.FirstOrDefault();
                ApplyNavigationParameters(parameters);
            }
            catch (Exception exception)
            {
                HandleException(exception, null);
            }
        }

        #region -- Overrides of ShBaseViewModel --

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Skipped while the routes have not loaded yet; Initialize applies the route or stop
            // ids once the load finishes.
            if (LightRailLine == null) return;

            ApplyNavigationParameters(parameters);
        }

        private void ApplyNavigationParameters(INavigationParameters parameters)
        {
            if (parameters.ContainsKey(nameof(ObtenexRouteDto.RouteId)))
            {
                var routeId = parameters.GetValue<string>(nameof(ObtenexRouteDto.RouteId));
                SelectedRoute = LightRailLine.FindRoute(routeId);
            }

            if (parameters.ContainsKey(nameof(ObtenexStopDto.StopId)))
            {
                var stopId = parameters.GetValue<string>(nameof(ObtenexStopDto.StopId));
                SelectedStop = LightRailLine.FindStop(stopId);
            }

            // A route id that was not found leaves the route null; it then falls back to the
            // selected stop's route, or else the first route.
            if (SelectedRoute == null)
            {
                SelectedRoute = SelectedStop == null
                                    ? SelectedRoute = LightRailLine.Routes.FirstOrDefault()
                                    : SelectedStop.Route;
            }
        }

        protected virtual void HandleException(Exception exception, string message)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception);

            // An explicit message wins, then the exception's own message, then a generic text.
            ToastService.LongAlert(string.IsNullOrEmpty(message)
                                       ? string.IsNullOrEmpty(exception.Message)
                                             ? "@An unexpected error has occurred"
                                             : exception.Message
                                       : message);
        }

        #endregion //-- Overrides of ShBaseViewModel --

        #region -- Commands --

        protected virtual void ExecuteChangeLineDirectionCommand()
        {
            if (LightRailLine == null) return;

            // Picks the first route whose id differs from the current one; with no route selected
            // this is simply the first route. This assumes the line has two routes, one per
            // direction.
            SelectedRoute = LightRailLine.Routes.FirstOrDefault(r => SelectedRoute?.Dto.RouteId.Equals(r.Dto.RouteId) != true);

            if (SelectedStop != null)
            {
                // Matches the stop by name on the new route, as stop ids differ between
                // directions; if no stop has that name the selection becomes null.
                SelectedStop = SelectedRoute?.Stops.FirstOrDefault(s => s.StopName.Equals(SelectedStop.StopName));
            }
        }

        #endregion //-- Commands --
    }

    /// <summary>
    /// Wraps the route DTOs and links each stop back to the route that contains it, which the
    /// stop-to-route fallback relies on.
    /// </summary>
    public class ObtenexLineViewModel
    {
        public ObtenexLineViewModel(System.Collections.Generic.IEnumerable<ObtenexRouteDto> dtos)
        {
            Routes = new System.Collections.ObjectModel.ObservableCollection<ObtenexRouteViewModel>();

            foreach (var dto in dtos)
            {
                var routeViewModel = new ObtenexRouteViewModel(dto);

                foreach (ObtenexStopViewModel stopViewModel in routeViewModel.Stops)
                {
                    stopViewModel.Route = routeViewModel;
                }

                Routes.Add(routeViewModel);
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual System.Collections.ObjectModel.ObservableCollection<ObtenexRouteViewModel> Routes { get; set; }

        /// <summary>
        /// Returns the first route with that id, or null; a route whose id is null throws here.
        /// </summary>
        public virtual ObtenexRouteViewModel FindRoute(string routeId) { return Routes.FirstOrDefault(r => r.Dto.RouteId.Equals(routeId)); }

        /// <summary>
        /// Searches the routes in order and returns the first stop with that id; a stop id shared
        /// by several routes resolves to the earliest route.
        /// </summary>
        public virtual ObtenexStopViewModel FindStop(string stopId)
        {
            foreach (var route in Routes)
            {
                var stop = route.Stops.FirstOrDefault(s => s.Dto.StopId.Equals(stopId));
                if (stop != null)
                    return stop;
            }

            return null;
        }
    }

    public class ObtenexRouteViewModel
    {
        public ObtenexRouteViewModel(ObtenexRouteDto dto)
        {
            Dto = dto;
            Stops = new System.Collections.ObjectModel.ObservableCollection<ObtenexStopViewModel>();

            // A null DTO gives a route with no stops instead of throwing.
            if (dto != null)
            {
                foreach (var stopDto in dto.Stops)
                {
                    Stops.Add(new ObtenexStopViewModel(stopDto));
                }
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual ObtenexRouteDto Dto { get; set; }
        public virtual System.Collections.ObjectModel.ObservableCollection<ObtenexStopViewModel> Stops { get; set; }

        public virtual string RouteName => Dto?.RouteName;
    }

    public class ObtenexStopViewModel
    {
        public ObtenexStopViewModel(ObtenexStopDto dto) { Dto = dto; }

        public virtual event PropertyChangedEventHandler PropertyChanged;

        public virtual ObtenexStopDto Dto { get; set; }
        public virtual ObtenexRouteViewModel Route { get; set; }

        public virtual string StopName => Dto?.StopName;
        public virtual string AccessibilityName => Dto?.StopNameWithDirection;
    }
}
