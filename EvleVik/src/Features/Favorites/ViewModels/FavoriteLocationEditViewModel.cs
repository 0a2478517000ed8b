using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Humanizer;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Features.Favorites.Models;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using EvleVik.Helpers;
using EvleVik.Helpers.NuGet;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;


namespace EvleVik.Features.Favorites.ViewModels
    {
    public class FavoriteLocationEditViewModel : FavoriteLocationBaseViewModel, IIAutoInitialize
        {
        private readonly ObservableRangeCollection<FavoriteLocation> _spItems = new ObservableRangeCollection<FavoriteLocation>();

        private FavoriteLocation _favoriteLocation;
        public virtual FavoriteLocation FavoriteLocation
            {
            get
                {
                return _favoriteLocation;
                }
            set
                {
                if (Equals(_favoriteLocation, value))
                    return;
                SetProperty(ref _favoriteLocation, value);
                }
            }


        private string _autoCompletePlace;
        public virtual string AutoCompletePlace
            {
            get
                {
                return _autoCompletePlace;
                }
            set
                {
                if (string.Equals(_autoCompletePlace, value, StringComparison.Ordinal))
                    return;
                // Each change to the text starts a new place search; setting the same string
                // again, compared ordinally, skips the search.
                SetProperty(ref _autoCompletePlace, value,
                    async () => await GetPlacesAsync());
                }
            }
    public virtual ObservableRangeCollection<FavoriteLocation> Items => _spItems;

    public virtual string AccessibilityName => string.Empty;

    private readonly DelegateCommand<FavoriteLocation> _selectItemCommand;
        public virtual DelegateCommand<FavoriteLocation> SelectItemCommand => _selectItemCommand;

        private readonly DelegateCommand _currentLocationCommand;
        public virtual DelegateCommand CurrentLocationCommand => _currentLocationCommand;

        public FavoriteLocationEditViewModel(INavigationService navigationService,
            IPageDialogService dialogService) : base(navigationService, dialogService)
            {
            Title = string.Empty;
            _selectItemCommand=new DelegateCommand<FavoriteLocation>(ExecuteSelectItemCommand);
            _currentLocationCommand=new DelegateCommand(ExecuteCurrentLocationCommand);
            }
            public override void AutoInitialize(INavigationParameters parameters)
                {
                base.AutoInitialize(parameters);

                base.AutoInitialize<FavoriteLocation>(parameters, nameof(FavoriteLocation));

                // Guid.Empty marks a location that has never been stored, so it gets the "add"
                // title; a stored entry, or no FavoriteLocation at all, gets the edit title.
                Title=FavoriteLocation?.Id.Equals(Guid.Empty)??false? AppResources.FavoriteLocations_Add:AppResources.FavoriteLocationEdit_Title;

                // Seeding the text with the stored address triggers an initial search when the
                // screen opens.
                AutoCompletePlace = FavoriteLocation?.Address;
                }

    /// <summary>
    /// async void: exceptions from Rename, the database or navigation are not caught here.
    /// </summary>
    private async void ExecuteSelectItemCommand(FavoriteLocation arg)
        {
        string name=await Rename(arg.Name);
        // A null or empty name from Rename leaves the entry untouched and keeps the screen open.
        if(!string.IsNullOrEmpty(name))
            {
			if(FavoriteLocation!=null)
				{
				// An empty Id means the entry is new: it gets a fresh Guid and the chosen place's
				// address and coordinates before insertion. A stored entry only takes the new
				// name, keeping its original place.
				if(FavoriteLocation.Id.Equals(Guid.Empty))
					{
					FavoriteLocation.Id=Guid.NewGuid();
					FavoriteLocation.Name=name;
					FavoriteLocation.Address=arg.Address;
					FavoriteLocation.Latitude=arg.Latitude;
					FavoriteLocation.Longitude=arg.Longitude;
					// The usage log is written only for new entries, after the insert, so renames
					// are never logged.
					LiteDbHelper.Insert(FavoriteLocation);
                    HttpLogger.Log(new SH.Shared.Dto.ServiceLogDto
                    {
                        ServiceReqId = App.AppServiceReq.Id,
                        ServiceReqGuid = App.AppServiceReq.Guid,
                        EventId = "AddFavoriteLocation",
                        EventData = $"[{FavoriteLocation.Name}]:{FavoriteLocation.Address}",
                        EventTimeSpan = SH.Shared.Dto.ServiceLogDto.FormattedElapsedTime(App.AppStartupTime),
                        Result = 1
                    });
                    }
				else
					{
					FavoriteLocation.Name=name;
					LiteDbHelper.Update(FavoriteLocation);
					}
				}
            // Navigation back also runs when FavoriteLocation is null, in which case nothing is
            // stored.
            await NavigationService.GoBackAsync();
            }
        }

    private async void ExecuteCurrentLocationCommand()
        {
        try
            {
            // The token source is disposed when the method ends, so it only spans the position
            // lookup and address resolution.
            using var cts = new CancellationTokenSource();
            var location = await CurrentLocation(cts.Token);
            if (location != null)
                {
                //get the approx address of current location using LocationExtensions
                 string address = await location.GetAddressAsync();
                //set the approx address to the autosuggest
                AutoCompletePlace = address;
                }
            }
        catch (Exception exception)
            {
            HandleLongTaskException(exception, false);
            }
        }

    private async Task GetPlacesAsync()
        {
        try
            {
            // The text is captured once so the search uses the value current when it started, even
            // if the property changes during the awaits.
            string place=AutoCompletePlace;
            var cancellationToken=CancellationToken();
            var locations = await GoogleApiHelper.GetPlacesAsync(place,cancellationToken);
            // The result list is replaced as a whole before directions are queried for each entry
            // in turn.
            Items.ReplaceRange(locations);
            foreach (var loc in Items)
                {
                await QueryDirectionAsync(loc, cancellationToken);
                }
            }
        catch (Exception exception)
            {
            HandleLongTaskException(exception, true);
            }
        }
    }
}
