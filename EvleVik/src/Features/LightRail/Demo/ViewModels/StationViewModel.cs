using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Humanizer;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.LightRail.Demo.Models;
using EvleVik.Features.LightRail.Demo.Services;
using EvleVik.Features.Transit.Models;
using EvleVik.Helpers;
using SH.Shared.Transit;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public class StationViewModel : LightRailBaseViewModel
    {
        /// <summary>
        /// These static fields outlive each page instance, so a new StationViewModel resumes the
        /// simulated station where the last one left off; OnNavigatedFrom writes them back.
        /// </summary>
        private static StationViewModelState _savedState = StationViewModelState.NoStation;
        private static StationInfo _savedStation = null;
        private static List<TrainInfo> _savedArrivedTrains = new List<TrainInfo>();

        private StationViewModelState _state = _savedState;
        public virtual StationViewModelState State
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                // TrainInTheStation is derived from State, so it is raised again here; otherwise
                // bindings on it would not refresh.
                SetProperty(ref _state, value, () => RaisePropertyChanged(nameof(TrainInTheStation)));
                OnPropertyChanged(nameof(TrainInTheStation));
            }
        }
        public virtual bool TrainInTheStation => State == StationViewModelState.OneTrainInTheStation || State == StationViewModelState.ManyTrainsInTheStation;

        private StationInfo _stationInfo = _savedStation;
        public virtual StationInfo StationInfo
        {
            get => _stationInfo;
            set
            {
                if (Equals(_stationInfo, value))
                {
                    return;
                }
                SetProperty(ref _stationInfo, value);
            }
        }

        /// <summary>
        /// The saved list is shared by reference, not copied, so Clear and Add in SetState also
        /// change _savedArrivedTrains.
        /// </summary>
        private List<TrainInfo> _arrivedTrains = _savedArrivedTrains;
        public virtual List<TrainInfo> ArrivedTrains => _arrivedTrains;

        private List<GtfsNearbyStopDto> _nearbyStops;
        public virtual List<GtfsNearbyStopDto> NearbyStops
        {
            get => _nearbyStops;
            private set => SetProperty(ref _nearbyStops, value);
        }

        private List<NextArrivalDto> _nextArrivals;
        public virtual List<NextArrivalDto> NextArrivals
        {
            get => _nextArrivals;
            private set => SetProperty(ref _nextArrivals, value);
        }

        public virtual DelegateCommand NearbyStopsCommand { get; }
        public virtual DelegateCommand HideNearbyStopsCommand { get; }
        public virtual DelegateCommand NextArrivalsCommand { get; }
        public virtual DelegateCommand HideNextArrivalsCommand { get; }
        public virtual DelegateCommand GetOnTheTrainCommand { get; }

        public StationViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            State = _savedState;
            StationInfo = _savedStation;
            _arrivedTrains = _savedArrivedTrains;

            NearbyStopsCommand = new DelegateCommand(ExecuteNearbyStopsCommand).ObservesCanExecute(() => IsNotBusy);
            HideNearbyStopsCommand = new DelegateCommand(() => { NearbyStops = null; }).ObservesCanExecute(() => IsNotBusy);

            NextArrivalsCommand = new DelegateCommand(ExecuteNextArrivalsCommand).ObservesCanExecute(() => IsNotBusy);
            HideNextArrivalsCommand = new DelegateCommand(() => { NextArrivals = null; }).ObservesCanExecute(() => IsNotBusy);

            GetOnTheTrainCommand = new DelegateCommand(GetOnTheTrain);

            _debugActionButtons = new List<IActionSheetButton>()
            {
                ActionSheetButton.CreateButton("No station", () => SetState(StationViewModelState.NoStation)),
                ActionSheetButton.CreateButton("No train in the station", () => SetState(StationViewModelState.NoTrainInTheStation)),
                ActionSheetButton.CreateButton("Train in the station", () => SetState(StationViewModelState.OneTrainInTheStation)),
                ActionSheetButton.CreateButton("Two trains in the station", () => SetState(StationViewModelState.ManyTrainsInTheStation)),
            };
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            _savedState = State;
            _savedStation = StationInfo;
            _savedArrivedTrains = ArrivedTrains;
        }

        /// <summary>
        /// Debug entry point that builds the fake data for a target state and only then assigns
        /// State, so the branches below can still read the previous state. Choosing the current
        /// state again does nothing, with no alert.
        /// </summary>
        private void SetState(StationViewModelState state)
        {
            if (State == state)
            {
                return;
            }

            string alertText = string.Empty;
            bool railsChanged = false;

            switch (state)
            {
                case StationViewModelState.NoStation:
                    StationInfo = null;
                    NextArrivals = null;
                    ArrivedTrains.Clear();
                    RaisePropertyChanged(nameof(ArrivedTrains));
                    NearbyStops = null;
                    break;
                case StationViewModelState.NoTrainInTheStation:
                    if (StationInfo == null)
                    {
                        StationInfo = StationInfo.FakeObject();
                        NextArrivals = null;
                    }

                    NearbyStops = null;
                    ArrivedTrains.Clear();
                    RaisePropertyChanged(nameof(ArrivedTrains));

                    // State still holds the old value here, which tells arriving at a station
                    // apart from a train leaving it.
                    if (State == StationViewModelState.NoStation)
                    {
                        alertText = "You are at a train station";
                    }
                    else if (TrainInTheStation)
                    {
                        alertText = "The train left the station";
                    }

                    break;
                case StationViewModelState.OneTrainInTheStation:
                    if (StationInfo == null)
                    {
                        StationInfo = StationInfo.FakeObject();
                    }
                    NearbyStops = null;
                    NextArrivals = null;
                    ArrivedTrains.Clear();
                    ArrivedTrains.Add(TrainInfo.FakeObject());
                    railsChanged = true;
                    break;
                case StationViewModelState.ManyTrainsInTheStation:
                    if (StationInfo == null)
                    {
                        StationInfo = StationInfo.FakeObject();
                    }
                    NearbyStops = null;
                    NextArrivals = null;
                    // Only tops the list up to two trains; a train already present from the
                    // one-train state is kept.
                    while (ArrivedTrains.Count < 2)
                    {
                        ArrivedTrains.Add(TrainInfo.FakeObject());
                        railsChanged = true;
                    }

                    // Set regardless of the loop, so the arrival alert and the optional beep
                    // always fire on entering this state.
                    railsChanged = true;

                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            // Overwrites any alert text from the switch; Last() is safe because both paths that
            // set railsChanged leave at least one train in the list.
            if (railsChanged)
            {
                RaisePropertyChanged(nameof(ArrivedTrains));
                alertText = "New train number " + ArrivedTrains.Last().TrainId + " arrival ";

                if (Settings.LightRailAutoBeep)
                {
                    // The false argument is passed on this automatic beep; the manual boarding
                    // paths call SendBeepingCommand with its default.
                    SendBeepingCommand(false);
                    alertText += Environment.NewLine;
                    alertText += "You may follow the beeping device";
                }
            }

            if (!string.IsNullOrEmpty(alertText))
            {
                ToastService.LongAlert(alertText);
            }

            State = state;
        }

        /// <summary>
        /// async void because it is bound to a command. Every exception is swallowed, and finally
        /// always clears IsBusy, so the busy-gated commands become usable again.
        /// </summary>
        private async void ExecuteNearbyStopsCommand()
        {
            IsBusy = true;
            try
            {
                try
                {
                    var nearbyStops = await TransitService.GetNearbyStops(3);
                    ToastService.LongAlert(nearbyStops.Any() ? $"{nearbyStops.Count} nearby stations found" : "No stations found");
                    // An empty result is stored as null, the same value the hide command sets.
                    NearbyStops = nearbyStops.Any() ? nearbyStops : null;
                }
                catch
                {
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ExecuteNextArrivalsCommand()
        {
            IsBusy = true;
            try
            {
                try
                {
                    await Task.Delay(1000);
                    var arrivals = new List<NextArrivalDto>();

                    // Each call moves the line numbers up by 100. Every tenth call resets the
                    // counter to 0 and returns an empty list, so the "No arrivals found" path is
                    // also shown. Example: calls give 100, 200 … 900, then the tenth gives no
                    // arrivals.
                    _counter += 100;
                    if (_counter >= 1000)
                    {
                        _counter = 0;
                    }
                    else
                    {
                        string[] destinations = _hebrew
                            ? new[] { "ככר  ציון", "בניין העירייה", "שוק מחנה יהודה", "הכותל המערבי", "האוניברסיטה העיברית" }
                            : new[] { "Main Street", "City Hall", "Market", "Municipal Theater", "The Hebrew University" };
                        // Destinations repeat by index modulo 5, and arrivals are spaced two
                        // minutes apart starting 10 minutes from now (10, 12 … 24).
                        for (int i = 0; i < NumOfNextArrivals; i++)
                        {
                            var arrival = new NextArrivalDto()
                            {
                                LineName = _counter + i + "",
                                Destination = destinations[i % destinations.Length],
                                ArrivalPlatformName = "1",
                                ExpectedArrivalTime = DateTime.Now.Add(TimeSpan.FromMinutes(10 + (i * 2))),
                            };
                            arrivals.Add(arrival);
                        }
                    }

                    ToastService.LongAlert(arrivals.Any() ? $"{arrivals.Count} arrivals found" : "No arrivals found");
                    NextArrivals = arrivals.Any() ? arrivals : null;
                }
                catch
                {
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private int _counter = 0;
        private const int NumOfNextArrivals = 8;

        /// <summary>
        /// With one train the beep goes straight to it. With several, the rider picks one from an
        /// action sheet; with none, nothing happens.
        /// </summary>
        private async void GetOnTheTrain()
        {
            if (ArrivedTrains.Count == 1)
            {
                SendBeepingCommand();
            }
            else if (ArrivedTrains.Any())
            {
                var buttons = new List<IActionSheetButton>();
                foreach (var arrivedTrain in ArrivedTrains)
                {
                    buttons.Add(ActionSheetButton.CreateButton(arrivedTrain.TrainId, () => SendBeepingCommand()));
                }
                buttons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
                await DisplayActionSheetAsync("SELECT TRAIN", buttons.ToArray());
            }
        }
    }
}
