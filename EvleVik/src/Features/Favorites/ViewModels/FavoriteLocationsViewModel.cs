using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Humanizer;
using SH.Shared.Dto;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using EvleVik.Features.Favorites.Models;
using EvleVik.Helpers;

namespace EvleVik.Features.Favorites.ViewModels
{
    /// <summary>
    /// Screen listing saved favourite places in their stored order; each item's direction is
    /// queried after the list loads.
    /// </summary>
    public class FavoriteLocationsViewModel : FavoriteLocationBaseViewModel
    {
        private readonly ObservableRangeCollection<FavoriteLocation> items = new ObservableRangeCollection<FavoriteLocation>();
        private readonly DelegateCommand<FavoriteLocation> selectItemCommand;
        private readonly DelegateCommand<FavoriteLocation> longPressCommand;
        private readonly DelegateCommand addItemCommand;

        public virtual ObservableRangeCollection<FavoriteLocation> Items => items;

        public virtual string AccessibilityName => string.Empty;
        public virtual DelegateCommand<FavoriteLocation> SelectItemCommand => selectItemCommand;
        public virtual DelegateCommand<FavoriteLocation> LongPressCommand => longPressCommand;
        public virtual DelegateCommand AddItemCommand => addItemCommand;

        public FavoriteLocationsViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            Title = AppResources.FavoriteLocations_Title;
            // The handler detaches itself on the first activation, so the remote log entry is
            // written at most once per view model instance.
            IsActiveChanged += OnActiveChangedJustOnce;
            selectItemCommand = new DelegateCommand<FavoriteLocation>(ExecuteSelectItemCommand);
            longPressCommand = new DelegateCommand<FavoriteLocation>(ExecuteLongPressCommand);
            addItemCommand = new DelegateCommand(ExecuteAddItemCommand);
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            await GetAllItems();
        }

        private async void OnActiveChangedJustOnce(object sender, EventArgs eventArgs)
        {
            if (IsActive)
            {
                IsActiveChanged -= OnActiveChangedJustOnce;
                // Loads only if navigation has not already filled the list, avoiding a second
                // database read and direction pass on first view.
                if (!Items.Any()) await GetAllItems();
                ShBaseViewModel.HttpLogger.Log(new ServiceLogDto
                {
                    ServiceReqId = App.AppServiceReq.Id,
                    ServiceReqGuid = App.AppServiceReq.Guid,
                    EventId = "FavoriteLocations",
                    EventData = $"{Items.Count} locations",
                    EventTimeSpan = ServiceLogDto.FormattedElapsedTime(App.AppStartupTime),
                    Result = 1,
                });
            }
        }

        private async Task GetAllItems()
        {
            // Clearing first keeps a reload from duplicating entries, for example after a removal.
            Items.Clear();
            var locations = LiteDbHelper.FindAll<FavoriteLocation>();
            // The list is filled before any direction query runs, so the screen shows every place
            // even if a query later fails.
            Items.AddRange(locations.OrderBy(location => location.OrderIndex));
            try
            {
                var cancellationToken = CancellationToken();
                // Queries run one at a time with a shared token; an exception stops the remaining
                // items and is handed to HandleLongTaskException.
                foreach (FavoriteLocation item in Items) await QueryDirectionAsync(item, cancellationToken);
            }
            catch (Exception ex) { HandleLongTaskException(ex, true); }
        }

        private async void ExecuteSelectItemCommand(FavoriteLocation arg)
        {
            await NavigationService.NavigateAsync("MapPage", new NavigationParameters { { "Destination", arg.ToXamLocation() } });
        }

        private async void ExecuteLongPressCommand(FavoriteLocation arg)
        {
            List<IActionSheetButton> buttons = new List<IActionSheetButton>();
            IActionSheetButton renameButton = ActionSheetButton.CreateButton(AppResources.FavoriteLocations_Rename, async () =>
            {
                string renameTo = await Rename(arg.Name);
                // A null or empty result leaves the name and the stored record unchanged.
                if (string.IsNullOrEmpty(renameTo)) return;
                arg.Name = renameTo;
                LiteDbHelper.Update(arg);
            });
            buttons.Add(renameButton);
            IActionSheetButton removeButton = ActionSheetButton.CreateButton(AppResources.FavoriteLocations_Remove, async () =>
            {
                if (await DisplayAlertAsync(arg.Name, AppResources.FavoriteLocations_ConfirmRemoval, AppResources.Dictionary_Yes, AppResources.Dictionary_No))
                {
                    // Deletes by Id and then reloads the whole list from the database, rather than
                    // removing the item from Items directly.
                    LiteDbHelper.Delete<FavoriteLocation>(arg.Id);
                    await GetAllItems();
                }
            });
            buttons.Add(removeButton);
            IActionSheetButton navigateButton = ActionSheetButton.CreateButton(AppResources.FavoriteLocations_NavigateTo, () => SelectItemCommand.Execute(arg));
            buttons.Add(navigateButton);
            buttons.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
            await DisplayActionSheetAsync(arg.Name, buttons.ToArray());
        }

        private async void ExecuteAddItemCommand()
        {
            FavoriteLocation favoriteLocation = new FavoriteLocation
            {
                Id = Guid.Empty,
                OrderIndex = Items.Count + 1,
            };
            await NavigationService.NavigateAsync("FavoriteLocationEditPage", new NavigationParameters { { "FavoriteLocation", favoriteLocation } });
        }
    }
}
