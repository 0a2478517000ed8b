using Prism.Navigation;
using EvleVik.ViewModels.BaseViewModels;
using System;
using System.Text;
using Xamarin.Essentials;
using Prism.Commands;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using Newtonsoft.Json;
using Prism.Services;

namespace EvleVik.Features.Admin.ViewModels
{
    /// <summary>
    /// Sets or stops a simulated GPS position that the rest of the app reads through
    /// GeoLocatorHelper.FakeLocation.
    /// </summary>
    public class FakeGpsViewModel : ShBaseViewModel
    {
        #region fields

        private double _latitude;
        private double _longitude;

        #endregion

        #region constructor

        public FakeGpsViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            // Default coordinates used until a saved fake location is restored when the page is
            // navigated to.
            _latitude = 52.0816159438506;
            _longitude = 4.32450156592566;
            Title = "Fake GPS";

            // Disabled while busy, so a second tap cannot start an overlapping reverse geocode.
            _changeLocationCommand = new DelegateCommand(ExecuteChangeLocationCommand)
                .ObservesCanExecute(() => IsNotBusy);
        }

        #endregion

        #region properties

        public virtual double Latitude
        {
            get => _latitude;
            set
            {
                if (_latitude == value) return;

                SetProperty(ref _latitude, value);
            }
        }

        public virtual double Longitude
        {
            get => _longitude;
            set
            {
                if (_longitude == value) return;

                SetProperty(ref _longitude, value);
            }
        }

        #endregion

        #region commands

        private readonly DelegateCommand _changeLocationCommand;

        public virtual DelegateCommand ChangeLocationCommand => _changeLocationCommand;

        private async void ExecuteChangeLocationCommand()
        {
            try
            {
                IsBusy = true;
                Location location = new Location();
                location.Latitude = Latitude;
                location.Longitude = Longitude;
                // Reverse geocodes the entered coordinates so the user can confirm the address
                // before it is applied.
                var newLocationPlacemark = await location.GetPlacemarkAsync();

                if (newLocationPlacemark is null)
                {
                    await DisplayAlertAsync("Can't find location", "Make sure your GPS coordinates are spelled correctly", "Close");
                }
                else
                {
                    if (await DisplayAlertAsync("Change Location to", PlacemarkToString(newLocationPlacemark), "OK", "Cancel"))
                    {
                        // Applied and persisted only after the user confirms; cancelling leaves
                        // the current fake location unchanged.
                        GeoLocatorHelper.FakeLocation = location;
                        // Save to Shared Preferences
                        Preferences.Set("FakeLocation", JsonConvert.SerializeObject(GeoLocatorHelper.FakeLocation));
                        await NavigationService.GoBackAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a geocoding error, is shown as a toast instead of being
                // thrown from async void.
                ToastService.LongAlert(ex.Message);
            }
            finally
            {
                // Reset in finally so the command is enabled again after an error or a cancel.
                IsBusy = false;
            }
        }

        #endregion

        #region methods

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // With nothing saved the empty string deserializes to null and the defaults stay;
                // unreadable saved data is ignored.
                var lastKnown = JsonConvert.DeserializeObject<Location>(Preferences.Get("FakeLocation", string.Empty));
                if (lastKnown != null)
                {
                    Latitude = lastKnown.Latitude;
                    Longitude = lastKnown.Longitude;
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Called from other screens; does nothing unless a fake location is set. Choosing Stop
        /// clears it in memory only, not the saved preference.
        /// </summary>
        public static async void OnFakeLocationStarted(BaseViewModel viewModel)
        {
            if (GeoLocatorHelper.FakeLocation != null)
            {
                var pm = await GeoLocatorHelper.FakeLocation.GetPlacemarkAsync();
                var str = pm is null ? "Can't find location" : PlacemarkToString(pm);

                if (await viewModel.DisplayAlertAsync("Current Location is", str, "Stop", "Cancel"))
                {
                    GeoLocatorHelper.FakeLocation = null;
                }
            }
        }

        /// <summary>
        /// Builds a three-line address: the street, or the feature name when there is no street,
        /// then city and country.
        /// </summary>
        private static string PlacemarkToString(Placemark placeMark)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(placeMark.GetStreetName()))
            {
                sb.AppendLine(placeMark.GetStreetName() + @",");
            }
            else if (!string.IsNullOrEmpty(placeMark.FeatureName))
            {
                sb.AppendLine(placeMark.FeatureName + "");

            }
            sb.AppendLine(placeMark.GetCityName() + @".");
            sb.AppendLine(placeMark.CountryName);

            return sb.ToString();
        }

        #endregion
    }
}
