#nullable enable
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Controls;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.XfEssentials;
using EvleVik.Models;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleVik.Features.FarDevices.ViewModels
{
    /// <summary>
    /// Screen listing registered devices around the user's location. The first load runs once, the
    /// first time the page becomes active; after that the list only reloads through RefreshCommand.
    /// </summary>
    public class FarDevicesViewModel : ShBaseViewModel
    {
        static class MyStrings
        {
            public static string Direction => Resources.AppResources.FarDevices_Direction;
            public static string FindingYourLocation => Resources.AppResources.FarDevices_FindingYourLocation;
            public static string SearchingDevices => Resources.AppResources.FarDevices_SearchingDevices;
            public static string DevicesAroundYou => Resources.AppResources.FarDevices_DevicesAroundYou;
        }

        /// <summary>
        /// Set only after a nearby-device search finishes. While it is false, FilterText changes
        /// leave FilteredItems alone, so clearing the filter during a refresh never filters the
        /// list being rebuilt.
        /// </summary>
        private bool _succeed;
        private List<ShNearbyDeviceDto> _items;
        private string _locationDisplay;
        private string _searchingResultDisplay;
        private string _filterText;
        private ICollection<ShNearbyDeviceDto> _filteredItems;
        private readonly DelegateCommand _toolsCommand;
        private readonly DelegateCommand _nearDevicesCommand;
        private readonly DelegateCommand<ShDeviceDto?> _selectItemCommand;
        public virtual string LocationDisplay
        {
            get => _locationDisplay;
            set
            {
                if (string.Equals(_locationDisplay, value))
                {
                    return;
                }    
                SetProperty(ref _locationDisplay, value);
            }
        }
        public virtual string SearchingResultDisplay
        {
            get => _searchingResultDisplay;
            set
            {
                if (string.Equals(_searchingResultDisplay, value))
                {
                    return;
                }
                SetProperty(ref _searchingResultDisplay, value);
            }
        }
        public virtual string FilterText
        {
            get => _filterText;
            set
            {
                if (string.Equals(_filterText, value))
                {
                    return;
                }
                SetProperty(ref _filterText, value);
            }
        }
        public virtual ICollection<ShNearbyDeviceDto> FilteredItems
        {
            get=> _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }
        public virtual DelegateCommand RefreshCommand
        {
            get => _toolsCommand;
        }
        public virtual DelegateCommand NearDevicesCommand
        {
            get => _nearDevicesCommand;
        }
        public virtual DelegateCommand<ShDeviceDto?> SelectItemCommand
        {
            get => _selectItemCommand;
        }
        public override string HelpText
        {
            get
            {
                if (!XfConfig.UseTabbedPage)
                {
                    return base.HelpText;
                }
                return string.Join
                (
                    Environment.NewLine,
                    Translator.MoreDevices,
                    Translator.FarDevices
                );
            }
        }
        public FarDevicesViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            _items = new List<ShNearbyDeviceDto>();
            _filterText = string.Empty;
            Title = XfConfig.UseTabbedPage ? Translator.MoreDevices : Translator.FarDevices;
            
            // Unsubscribes itself on the first activation. Without this, every return to the page
            // would start a new location and device search.
            IsActiveChanged += OnActiveChangedJustOnce;

            _toolsCommand = new DelegateCommand
            (
                async () => await RefreshAsync()
            ).ObservesCanExecute(() => IsNotBusy);

            _nearDevicesCommand = new DelegateCommand
            (
                async () => await NavigationService.NavigateAsync("../NearDevicesPage", TransitionType.SlideFromTop)
            );

            _selectItemCommand = new DelegateCommand<ShDeviceDto?>
            (
                device =>
                {
                    if (device is null)
                    {
                        return ;
                    }
                    if (IsAdministrator)
                    {
                        ExecuteAdministratorCommand(device);
                        return ;
                    }
                    ExecuteUserCommand(device);
                }
            );
        }
        async void ExecuteUserCommand(ShDeviceDto device)
        {
            string title = MyStrings.Direction;
            string message = device.ShortDescription!;
            string btnOk = "OK";
            string btnCancel = "Cancel";
            if (await DisplayAlertAsync(title, message, btnOk, btnCancel))
            {
                OpenMap(device);
            }
        }
        async void ExecuteAdministratorCommand(ShDeviceDto device)
        {
            string title = device.ShortDescription!;
            List<IActionSheetButton> lsBtns = new List<IActionSheetButton>();
            IActionSheetButton direction = ActionSheetButton.CreateButton("Directions", ()=> OpenMap(device));
            lsBtns.Add(direction);
            IActionSheetButton activate = ActionSheetButton.CreateButton("Activate", async () =>
                {
                    // DevType 7 is treated as a cluster master. Activating one asks for
                    // confirmation first, and Cancel leaves the active device unchanged.
                    if (device.DevType == 7)
                    {
                        StringBuilder messageBuilder = new StringBuilder();
                        messageBuilder.AppendLine("You are about to activate a cluster master device directly.");
                        messageBuilder.AppendLine("You will not be able to fully control it.");
                        messageBuilder.AppendLine("To gain full control you need to activate one of its nodes.");

                        bool answer = await DisplayAlertAsync(title, messageBuilder.ToString(), "OK", "Cancel");

                        if (!answer)
                        {
                            return;
                        }
                    }
                    ShDevice.Current.SetManually(device.Identifier);
                }
            );
            lsBtns.Add(activate);
            lsBtns.Add(ActionSheetButton.CreateCancelButton("Close", () => { }));
            await DisplayActionSheetAsync(title, lsBtns.ToArray());
        }
        private void OpenMap(ShDeviceDto? device)
        {
            if (device?.Location is null)
            {
                return ;
            }    
            OpenMap(device.ShortDescription, device.Location, true);
        }
        /// <summary>
        /// FilterText changes rebuild FilteredItems. Changes to the two display strings are also
        /// shown as toasts, so every status step of a refresh shows up as a toast.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            if (args.PropertyName.Equals(nameof(FilterText)))
            {
                if (!_succeed)
                {
                    return ;
                }    
                // On a refresh, _succeed is cleared before FilterText is reset, so the reset skips
                // this block.
                FilteredItems = Filter(FilterText);
                SearchingResultDisplay = $"{FilteredItems.Count} {MyStrings.DevicesAroundYou}";
                return ;
            }
            if (args.PropertyName.Equals(nameof(LocationDisplay)))
            {
                ToastService.ShortAlert(LocationDisplay);
                return;
            }
            if (args.PropertyName.Equals(nameof(SearchingResultDisplay)))
            {
                ToastService.LongAlert(SearchingResultDisplay);
                return;
            }
        }
        protected override async void OnExecuteToolsCommand()
        {
            await NavigationService.NavigateAsync("FarDevicesPrefPage", TransitionType.SlideFromRight);
        }
        void OnActiveChangedJustOnce(object? sender, EventArgs eventArgs)
        {
            if (!IsActive)
            {
                return;
            }
            // Removed before Execute, so a throwing refresh still runs only once.
            IsActiveChanged -= OnActiveChangedJustOnce;
            try
            {
                RefreshCommand.Execute();
            }
            catch (Exception err)
            {
                ToastService.LongAlert(err.ToString());
                return ;
            }
        }
        private async Task RefreshAsync()
        {
            try
            {
                IsBusy = true;
                // Everything is reset before the search starts. If a later step fails or returns
                // early, the screen shows an empty list rather than stale results.
                _succeed = false;
                LocationDisplay = string.Empty;
                SearchingResultDisplay = string.Empty;
                Location? location = null;
                // A new list instead of Clear(), because FilteredItems may still reference the old
                // _items when an empty filter returned it.
                _items = new List<ShNearbyDeviceDto>();
                FilterText = string.Empty;
                FilteredItems = _items;
                try
                {
                    LocationDisplay = MyStrings.FindingYourLocation;
                    // The source is published through FACancellationTokenSource so the lookup can
                    // be cancelled elsewhere. It is disposed when the block ends, even on the
                    // early return for a null location.
                    using (var cts = FACancellationTokenSource = new CancellationTokenSource())
                    {
                        location = await GeoLocatorHelper.GetLocationAsync(GeolocationAccuracy.Default, FACancellationTokenSource.Token);
                        if (location is null)
                        {
                            // No location means no search. _succeed stays false and the finally
                            // block still clears IsBusy.
                            return ;
                        }
                    }
                    LocationDisplay = await location.GetAddressAsync();
                    if (string.IsNullOrEmpty(LocationDisplay))
                    {
                        // Falls back to raw coordinates when reverse geocoding gives no address,
                        // e.g. "Latitude:48.85. Longitude:2.35.".
                        LocationDisplay = $"Latitude:{location.Latitude}. Longitude:{location.Longitude}.";
                    }
                }
                catch (Exception err)
                {
                    LocationDisplay = err.Message;
                    // The inner catches first put the error into the matching display, then
                    // rethrow so the outer catch shows it as a toast and the finally block runs.
                    throw;
                }
                // If the page was left during the location lookup, the device search is skipped.
                // _succeed stays false, so filtering stays inactive until the next refresh.
                if (!IsActive)
                {
                    return ;
                }
                try
                {
                    SearchingResultDisplay = MyStrings.SearchingDevices;
                    _items = await ShService
                        .GetNearbyDevicesAsync(location, Settings);
                    // A copy, so the FilteredItems collection handed to the view is not the _items
                    // instance.
                    FilteredItems = _items.ToList();
                    SearchingResultDisplay = $"{FilteredItems.Count} {MyStrings.DevicesAroundYou}";
                    _succeed = true;
                }
                catch (Exception err)
                {
                    SearchingResultDisplay = err.Message;
                    throw;
                }
                location = null;
            }
            catch (Exception arg)
            {
                ToastService.LongAlert(arg.Message);
            }
            finally
            {
                // IsBusy is reset on the main thread because it drives the command's CanExecute
                // and UI bindings, and an await may resume on another thread.
                Device.BeginInvokeOnMainThread(
                    ()=>
                    {
                        IsBusy = false;
                    });
            }
        }

        /// <summary>
        /// Blank or whitespace text returns _items itself, in service order. Otherwise it is a
        /// case-insensitive substring match on the short or long description, and a null
        /// description never matches. Matches are ordered by ascending Distance, so "PUMP" matches
        /// a device described as "Water pump 2".
        /// </summary>
        private ICollection<ShNearbyDeviceDto> Filter(string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return _items;
            }
            filterText = filterText.ToLowerInvariant();
            return _items.Where(dto => ((dto.Device.ShortDescription?.ToLowerInvariant().Contains(filterText) ?? false) || (dto.Device.LongDescription?.ToLowerInvariant().Contains(filterText) ?? false))).OrderBy(dto => dto.Distance).ToList();
        }
    }
}
