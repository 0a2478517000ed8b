using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.LightRail.Demo.Models;
using EvleVik.Features.LightRail.Demo.Services;
using EvleVik.Helpers;
using System;
using System.Collections.Generic;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public class TrainViewModel : LightRailBaseViewModel
    {
        /// <summary>
        /// These statics keep the simulated train across page instances and are written back in
        /// OnNavigatedFrom.
        /// </summary>
        private static TrainViewModelState _savedState;
        private static TrainInfo _savedTrain;

        private TrainViewModelState _state = _savedState;
        public virtual TrainViewModelState State
        {
            get => _state;
            set
            {
                if (_state == value)
                {
                    return;
                }

                SetProperty(ref _state, value);
            }
        }

        private TrainInfo _trainInfo = _savedTrain;
        public virtual TrainInfo TrainInfo
        {
            get => _trainInfo;
            set
            {
                if (Equals(_trainInfo, value))
                {
                    return;
                }
                SetProperty(ref _trainInfo, value);
            }
        }

        public virtual DelegateCommand GetOffTheTrainCommand { get; }

        /// <summary>
        /// Records that the rider asked to get off before the stop, so the beep can be sent once
        /// the train reaches TrainIsGoingToStop.
        /// </summary>
        private bool _getOffTheTrain;

        public TrainViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            GetOffTheTrainCommand = new DelegateCommand(GetOffTheTrain);

            _debugActionButtons = new List<IActionSheetButton>()
            {
                ActionSheetButton.CreateButton("No train found", () => SetState(TrainViewModelState.NoTrain)),
                ActionSheetButton.CreateButton("You are in the train", () => SetState(TrainViewModelState.InTheTrain)),
                ActionSheetButton.CreateButton("Train is going to stop", () => SetState(TrainViewModelState.TrainIsGoingToStop)),
            };
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            _savedState = State;
            _savedTrain = _trainInfo;
        }

        private void SetState(TrainViewModelState state)
        {
            if (State == state)
            {
                return;
            }

            switch (state)
            {
                // Leaving the train, or boarding again, cancels a pending get-off request.
                case TrainViewModelState.NoTrain:
                    TrainInfo = null;
                    _getOffTheTrain = false;
                    break;
                case TrainViewModelState.InTheTrain:
                    if (TrainInfo == null)
                    {
                        TrainInfo = TrainInfo.FakeObject();
                    }
                    _getOffTheTrain = false;
                    break;
                // _getOffTheTrain is left as it is here, so a request made while riding carries
                // over to the stop.
                case TrainViewModelState.TrainIsGoingToStop:
                    if (TrainInfo == null)
                    {
                        TrainInfo = TrainInfo.FakeObject();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }

            // Assigned before the check below so that GetOffTheTrain sees the new state and beeps
            // instead of showing the waiting toast.
            State = state;

            if (State == TrainViewModelState.TrainIsGoingToStop && _getOffTheTrain)
            {
                GetOffTheTrain();
            }
        }

        /// <summary>
        /// In InTheTrain this only records the request. In TrainIsGoingToStop it beeps right away.
        /// In NoTrain the flag is set, but nothing else happens.
        /// </summary>
        private void GetOffTheTrain()
        {
            _getOffTheTrain = true;
            switch (State)
            {
                case TrainViewModelState.InTheTrain:
                    ToastService.LongAlert("We will let you know when the train is about to stop");
                    break;
                case TrainViewModelState.TrainIsGoingToStop:
                    SendBeepingCommand();
                    break;
            }
        }
    }
}
