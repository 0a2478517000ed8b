using Newtonsoft.Json;
using EvleVik.Helpers;
using SH.Shared.Transit;
using System;
using System.ComponentModel;
using Xamarin.Essentials;

namespace SH.Shared
{
    public class AppSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Settings come from preferences once, on first access to Instance; setters do not write
        /// them back.
        /// </summary>
        static readonly Lazy<AppSettings> Lazy = new Lazy<AppSettings>(PreferencesHelper<AppSettings>.GetFromPreferences);

        public static AppSettings Instance => Lazy.Value;

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tolerance for the POI compass match; default 18.
        /// </summary>
        int poiCompassTolerance = 18;
        public virtual int PoiCompassTolerance
        {
            get => poiCompassTolerance; 
            set 
            {
                if (poiCompassTolerance == value) return;
                poiCompassTolerance = value;
                OnPropertyChanged(nameof(PoiCompassTolerance));
            } 
        }

        /// <summary>
        /// Default pause is 60; the unit is not stated here.
        /// </summary>
        int autoPlayPause = 60;
        public virtual int AutoPlayPause
        {
            get => autoPlayPause; 
            set 
            {
                if (autoPlayPause == value) return;
                autoPlayPause = value;
                OnPropertyChanged(nameof(AutoPlayPause));
            } 
        }

        int numOfPelvoNoBeeps = 2;
        public virtual int NumOfPelvoNoBeeps
        {
            get => numOfPelvoNoBeeps;
            set
            {
                if (numOfPelvoNoBeeps == value) return;
                numOfPelvoNoBeeps = value;
                OnPropertyChanged(nameof(NumOfPelvoNoBeeps));
            }
        }

        /// <summary>
        /// The backing field name differs from the property; the radius is in meters, default 500.
        /// </summary>
        int minDistanceToUpdateRequests = 500;
        /// <summary>
        /// minDistance traveled to update poi and cache, in meters
        /// </summary>
        public virtual int DataCachingRadius
        {
            get => minDistanceToUpdateRequests;
            set
            {
                if (minDistanceToUpdateRequests == value) return;
                minDistanceToUpdateRequests = value;
                OnPropertyChanged(nameof(DataCachingRadius));
            }
        }

        /// <summary>
        /// Enabled by default.
        /// </summary>
        bool sendToAllTrafficLights = true;
        public virtual bool SendToAllTrafficLights
        {
            get => sendToAllTrafficLights;
            set
            {
                if (sendToAllTrafficLights == value) return;
                sendToAllTrafficLights = value;
                OnPropertyChanged(nameof(SendToAllTrafficLights));
            }
        }

        TransitButton transitButton = TransitButton.Button;
        public virtual TransitButton TransitButton
        {
            get => transitButton;
            set
            {
                if (transitButton == value) return;
                transitButton = value;
                OnPropertyChanged(nameof(TransitButton));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
