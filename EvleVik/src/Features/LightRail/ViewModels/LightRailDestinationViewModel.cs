using System.Collections.ObjectModel;
using System.ComponentModel;
using EvleVik.Features.LightRail.Services;
using EvleVik.Features.LightRail.ViewModels.Common;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace EvleVik.Features.LightRail.ViewModels
{
    /// <summary>
    /// Lists the stops that come after the selected stop on its route, as destinations.
    /// </summary>
    public class LightRailDestinationViewModel : BaseLightRailViewModel
    {
        private readonly ObservableCollection<ObtenexStopViewModel> _items = new ObservableCollection<ObtenexStopViewModel>();
        private readonly DelegateCommand<ObtenexStopViewModel> _selectCommand;
        private readonly DelegateCommand<ObtenexStopViewModel> _longPressedCommand;

        public LightRailDestinationViewModel(ILightRailService lightRailService, INavigationService navigationService, IPageDialogService dialogService) : base(lightRailService, navigationService, dialogService)
        {
            _selectCommand = new DelegateCommand<ObtenexStopViewModel>(ExecuteSelectCommand);
            _longPressedCommand = new DelegateCommand<ObtenexStopViewModel>(ExecuteLongPressedCommand);
        }

        public virtual ObservableCollection<ObtenexStopViewModel> Items => _items;

        public virtual DelegateCommand<ObtenexStopViewModel> SelectCommand => _selectCommand;

        public virtual DelegateCommand<ObtenexStopViewModel> LongPressedCommand => _longPressedCommand;

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            // The list is rebuilt every time SelectedStop changes.
            if (string.Equals(args.PropertyName, nameof(SelectedStop)))
            {
                Items.Clear();

                // Stops are added only after the selected stop's id is found. The selected stop
                // itself is left out. For a route A, B, C, D with B picked, the list is C, D. If
                // the id never matches, or no stop is selected, the list stays empty.
                var canAdd = false;
                foreach (var stop in SelectedStop?.Route.Stops ?? new ObservableCollection<ObtenexStopViewModel>())
                {
                    if (canAdd)
                    {
                        Items.Add(stop);
                    }
                    else
                    {
                        // Once this turns true it is never checked again, so later stops with the
                        // same id are still added.
                        canAdd = stop.Dto.StopId.Equals(SelectedStop.Dto.StopId);
                    }
                }
            }
        }

        protected virtual void SelectItem(ObtenexStopViewModel arg)
        {
            foreach (var item in Items)
            {
            }
        }

        /// <summary>
        /// Both handlers select the item first and then show its stop name in a notice.
        /// </summary>
        private async void ExecuteSelectCommand(ObtenexStopViewModel arg)
        {
            SelectItem(arg);
            await DisplayAlertAsync($"{GetType().Name} - Select", arg.StopName, "Close");
        }

        private async void ExecuteLongPressedCommand(ObtenexStopViewModel arg)
        {
            SelectItem(arg);
            await DisplayAlertAsync($"{GetType().Name} - LongPressed", arg.StopName, "Close");
        }
    }
}
