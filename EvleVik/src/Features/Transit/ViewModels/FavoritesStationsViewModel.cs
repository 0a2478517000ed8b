using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using EvleVik.Resources;
using EvleVik.Services;
using SH.Shared.Transit;
using Prism.Services;
using EvleVik.ViewModels.BaseViewModels;
using Xamarin.Forms;
using EvleVik.Helpers;

namespace EvleVik.Features.Transit.ViewModels
{
    public class FavoritesStationsViewModel : StationsBaseViewModel
    {
        public FavoritesStationsViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            // Refresh only when the screen next becomes active; the handler detaches itself after
            // its first active run.
            IsActiveChanged += OnceOnActiveChanged;

            _refreshCommand = new DelegateCommand(async () =>
                    await RefreshAsync())
                .ObservesCanExecute(() => IsNotBusy);

            // A change to the favourites re-arms the one-shot handler so the list reloads on the
            // next activation, not immediately.
            Settings.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName.Equals(nameof(Settings.TransitFavorites)))
                    IsActiveChanged += OnceOnActiveChanged;
            };
        }

        private readonly DelegateCommand _refreshCommand;
        public virtual DelegateCommand RefreshCommand
        {
            get => _refreshCommand;
        }

        public override string HelpText =>
            string.Join(Environment.NewLine,
                Title!,
                AppResources.TransitFavorites_Title
            );

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName.Equals(nameof(EmptyMessage)))
            {
                // Every change to EmptyMessage, including to an empty string, raises a toast.
                ToastService.LongAlert(EmptyMessage!, false);
            }
        }

        private void OnceOnActiveChanged(object sender, EventArgs eventArgs)
        {
            if (!IsActive) return;

            // Detach before refreshing so later activations do not reload unchanged favourites.
            IsActiveChanged -= OnceOnActiveChanged;

            try
            {
                RefreshCommand.Execute();
            }
            catch (Exception e)
            {
                ToastService.LongAlert(e.ToString(), false);
            }
        }

        private async Task RefreshAsync()
        {
            // Set before loading so an empty favourites list shows its message even if the request
            // fails.
            EmptyMessage = Settings.TransitFavorites!.Any() ? string.Empty :
                AppResources.TransitFavorites_EmptyMessage;

            try
            {
                IsBusy = true; FACancellationTokenSource = new CancellationTokenSource();
                // The source is disposed when this block exits, after the request completes or
                // throws.
                using var __ = FACancellationTokenSource;

                var response =
                    await _transitService.GetFavoritesStopsAsync(FACancellationTokenSource.Token);
                StopCollection = response?.Result;
                _serviceReq = response?.ServiceReq;
            }
            catch (Exception exception)
            {
                HandleLongTaskException(exception, true);
            }
            finally
            {
                // IsBusy is reset on the main thread because it drives UI state and re-enables the
                // refresh command.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBusy = false;
                });
            }
        }
    }
}
