/*
 * Backs a preferences screen for nearby devices: a picker of search radii, unit-of-measure choices
 * and a list of category toggles that all start checked. The constructor builds the radius list
 * from the current units and rebuilds it whenever Settings reports a UnitOfMeasure change, keeping
 * the same numeric radius selected. Leaving the page calls Settings.SetToPreferences before the
 * base navigation handling.
 */
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Models;
using EvleVik.Models.Enums;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using System;
using System.Collections.Generic;

namespace EvleVik.Features.FarDevices.ViewModels
{
    public class FarDevicesPrefViewModel : ShBaseViewModel
    {
        /// <summary>
        /// Built once per instance from the UnitOfMeasure enum, so the choices never change while
        /// the page is open.
        /// </summary>
        readonly XfPickerItemsSource _unitOfMeasureValues = EnumExtension.GetPickerItemsSource<UnitOfMeasure>();
        public virtual XfPickerItemsSource UnitOfMeasureValues => _unitOfMeasureValues;
        readonly DelegateCommand _selectAllCommand;
        public virtual DelegateCommand SelectAllCommand => _selectAllCommand;

        XfPickerItemsSource _radiusList = new XfPickerItemsSource();
        public virtual XfPickerItemsSource RadiusList
        {
            get { return _radiusList; }
            set { if (Equals(_radiusList, value)) return; SetProperty(ref _radiusList, value); }
        }

        /// <summary>
        /// Seven fixed categories, all checked at start; nothing here ever unchecks them.
        /// </summary>
        readonly List<XfCheckableItem> _categories = new List<XfCheckableItem>()
        {
            new XfCheckableItem() { Text = $"Shop", FAIcon = FontAwesome.FACreditCard,  IsChecked = true },
            new XfCheckableItem() { Text = $"Health", FAIcon = FontAwesome.FAHSquare,  IsChecked = true },
            new XfCheckableItem() { Text = $"Food", FAIcon = FontAwesome.FAUtensils,  IsChecked = true },
            new XfCheckableItem() { Text = $"Financial", FAIcon = FontAwesome.FAHandHoldingUsd, IsChecked = true },
            new XfCheckableItem() { Text = $"Transportation", FAIcon = FontAwesome.FABus,  IsChecked = true },
            new XfCheckableItem() { Text = $"Hiking", FAIcon = FontAwesome.FAHiking,  IsChecked = true },
            new XfCheckableItem() { Text = $"Education", FAIcon = FontAwesome.FAGraduationCap,  IsChecked = true },
        };
        public virtual List<XfCheckableItem> Categories => _categories;

        public FarDevicesPrefViewModel
        (
            INavigationService navigationService,
            IPageDialogService dialogService
        )
            : base(navigationService, dialogService)
        {
            Title = MyStrings.Title;
            // Only ever checks items; no command in this class clears them.
            _selectAllCommand = new DelegateCommand(() => { foreach (var c in Categories) c.IsChecked = true; });

            // Must run before the handler below is attached, so RadiusList already matches the
            // units when the page first shows.
            InitializeRadiusList();
            Settings.PropertyChanged += (sender, args) =>
            {
                // In case we change imperial options, we need to adjust the distance.
                if (args.PropertyName.Equals(nameof(Settings.UnitOfMeasure)))
                {
                    // Kept before the rebuild so the same number is restored against the new
                    // labels, for example 5 moves from "5 Km" to "5 Mile".
                    double current = Settings.NearbyRadius;
                    InitializeRadiusList();

                    // Force selected option to change.
                    Settings.NearbyRadius = 0;
                    Settings.NearbyRadius = current;
                }
            };
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Settings.SetToPreferences();
            base.OnNavigatedFrom(parameters);
        }
        void InitializeRadiusList()
        {
            // ImperialUnits chooses the labels, while the handler reacts to UnitOfMeasure changes.
            string unit = Settings.ImperialUnits ? "Mile" : "Km";
            // A new instance rather than clearing the old one, so the setter sees a different
            // object and does not return early; it is filled before it is assigned, since the
            // picker reads the items when RadiusList changes.
            var radiusList = new XfPickerItemsSource();
            // The two smallest entries keep the values 0.25 and 0.50 in both modes but are labeled
            // in meters when not imperial, so 0.25 shows as "250 Meters".
            radiusList.AddItem(Settings.ImperialUnits ? $"0.25 {unit}" : "250 Meters", 0.25);
            radiusList.AddItem(Settings.ImperialUnits ? $"0.50 {unit}" : "500 Meters", 0.50);
            double[] radiusArray = new double[] { 1, 2, 5, 10, 20, 50, 100 };
            // F0 drops the decimals, so each whole value gives a label such as "20 Km".
            foreach (var r in radiusArray)
                radiusList.AddItem($"{r:F0} {unit}", r);
            RadiusList = radiusList;
        }
        public static class MyStrings
        {
            public static string Title => AppResources.FarDevicesOptions;
            public static string ShortTitle => AppResources.FarDevicesOptions_ShortTitle;
            public static string Back => AppResources.FarDevicesOptions_Back;
        }
    }
}
