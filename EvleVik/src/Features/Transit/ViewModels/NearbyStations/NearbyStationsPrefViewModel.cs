using System;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.ViewModels.BaseViewModels;
using EvleVik.Resources;

namespace EvleVik.Features.Transit.ViewModels.NearbyStations
{
    /// <summary>
    /// Preferences for the nearby-stops screen: unit of measure, search radius and arrival preview
    /// window.
    /// </summary>
    public class NearbyStationsPrefViewModel : ShBaseViewModel
    {
        readonly XfPickerItemsSource unitOfMeasureValues = EnumExtension.GetPickerItemsSource<UnitOfMeasure>();
        public virtual XfPickerItemsSource UnitOfMeasureValues => unitOfMeasureValues;

        XfPickerItemsSource _radiusList = new XfPickerItemsSource();
        public virtual XfPickerItemsSource RadiusList
        {
            get => _radiusList;
            set
            {
                if (Equals(_radiusList, value)) return;
                SetProperty(ref _radiusList, value);
            }
        }

        XfPickerItemsSource _previewIntervalList = new XfPickerItemsSource();
        public virtual XfPickerItemsSource PreviewIntervalList
        {
            get => _previewIntervalList;
            set
            {
                if (Equals(_previewIntervalList, value)) return;
                SetProperty(ref _previewIntervalList, value);
            }
        }

        public NearbyStationsPrefViewModel(INavigationService navigationService, IPageDialogService dialogService) :
            base(navigationService, dialogService)
        {
            Title = MyStrings.Title;
            InitializeRadiusList();
            // When units change, the radius labels are rebuilt and the stored radius is re-raised
            // so the picker reselects it against the new list.
            Settings.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName.Equals(nameof(Settings.UnitOfMeasure)))
                {
                    InitializeRadiusList();
                    Settings.ForcePropertyChanged(nameof(Settings.TransitNearbyStopsRadius));
                }
            };
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Persists settings when leaving the page, so values picked here are saved only on
            // navigation away.
            Settings.SetToPreferences();
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Item values are bare numbers in the chosen unit: 0.25 means 250 meters in metric or a
        /// quarter mile in imperial.
        /// </summary>
        void InitializeRadiusList()
        {
            string uomString = Settings.ImperialUnits ? "Mile" : "Km";

            var nearbyStopsRadiusItems = new XfPickerItemsSource();

            // Metric shows sub-kilometre values in meters while the stored value stays in km, e.g.
            // "500 Meters" maps to 0.5.
            var lowDistUom = Settings.ImperialUnits ? $"0.25 {uomString}" : "250 Meters";
            nearbyStopsRadiusItems.AddItem(lowDistUom, 0.25);

            var midDistUom = Settings.ImperialUnits ? $"0.50 {uomString}" : "500 Meters";
            nearbyStopsRadiusItems.AddItem(midDistUom, 0.5);

            var highDistanceItems = new double[] { 1, 2, 5, 10 };
            // "{0:F0}" drops decimals, so 2 shows as "2 Km"; values here must be whole numbers or
            // the label would round.
            foreach (var d in highDistanceItems)
                nearbyStopsRadiusItems.AddItem(string.Format("{0:F0} {1}", d, uomString), d);

            RadiusList = nearbyStopsRadiusItems;

            {
                // Arrival time preview interval
                var intervalSource = new XfPickerItemsSource();
                // Values are minutes, e.g. "1 hour" is stored as 60.
                intervalSource.AddItem("30 minutes", 30);
                intervalSource.AddItem("45 minutes", 45);
                intervalSource.AddItem("1 hour", 60);
                intervalSource.AddItem("90 minutes", 90);

                PreviewIntervalList = intervalSource;
            }
        }

        public static class MyStrings
        {
            public static string Title => AppResources.NearbyStationsOptions_Title;
            public static string ShortTitle => AppResources.NearbyStationsOptions_ShortTitle;
            public static string Back => AppResources.NearbyStationsOptions_Back;
        }
    }
}
