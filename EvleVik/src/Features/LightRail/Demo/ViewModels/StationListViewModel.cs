using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.LightRail.Demo.Services;
using EvleVik.Helpers;
using SH.Shared.Transit;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public class StationListViewModel : LightRailBaseViewModel
    {
        private List<GtfsNearbyStopDto> _nearbyStops;

        public virtual List<GtfsNearbyStopDto> NearbyStops
        {
            get => _nearbyStops;
            private set => SetProperty(ref _nearbyStops, value);
        }

        public virtual DelegateCommand RefreshCommand { get; }

        public StationListViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            RefreshCommand = new DelegateCommand(ExecuteRefreshCommand)
                .ObservesCanExecute(() => IsNotBusy);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // A refresh starts on every arrival at the page, including a return from another page.
            RefreshCommand.Execute();
        }

        private async void ExecuteRefreshCommand()
        {
            IsBusy = true;
            try
            {
                var nearbyStops = await TransitService.GetNearbyStops(10);
                // Shows the count, such as "4 nearby stations found", or a no-stations message.
                ToastService.LongAlert(nearbyStops.Any()
                    ? $"{nearbyStops.Count} nearby stations found"
                    : "No stations found", false);
                // An empty result is exposed as null rather than an empty list.
                NearbyStops = nearbyStops.Any() ? nearbyStops : null;
            }
            catch
            {
            }
            finally
            {
                // Runs on success and failure, so the refresh command is enabled again.
                IsBusy = false;
            }
        }
    }
}
