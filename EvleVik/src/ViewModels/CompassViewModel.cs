using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Converters;
using EvleVik.Features.Settings.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.NuGet;
using EvleVik.Models;
using EvleVik.Resources;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared;
using SH.Shared.Dto;

namespace EvleVik.ViewModels
{
    public class CompassViewModel : DeviceBaseViewModel, IIAutoInitialize
    {
        private const string BeepSound = "beep-08b.mp3";
        private DeviceTimer _deviceTimer;

        private DateTime? _compassIntroTime;
        /// <summary>
        /// Static, so the accuracy toggle outlives this view model. It is saved in Destroy and
        /// restored by the next instance's constructor.
        /// </summary>
        private static bool HIGH_ACCURACY;

        private bool _highAccuracy;
        private double _heading;
        private double _imageRotation;
        private string _compassPoint = string.Empty;
        private string _accessibilityCompassPoint = string.Empty;
        private ShPoiDto _pointOfInterest;
        private string _pointOfInterestDescription = string.Empty;
        private string _pointOfInterestDirection = string.Empty;
        private bool _technicianMode;
        private ShDeviceDto _deviceDto;
        private bool _canExecuteAddPoiCommand;
        private bool _canExecuteDelPoiCommand;

        private static TimeSpan CompassIntroDelay => TimeSpan.FromSeconds(3.5);

        /// <summary>
        /// In technician mode the title is the device's short description, falling back to
        /// DefaultTitle when it is blank.
        /// </summary>
        protected override string DeviceViewTitle
        {
            get
            {
                if (!TechnicianMode)
                    return base.DeviceViewTitle;

                if (string.IsNullOrWhiteSpace(DeviceDto?.ShortDescription))
                    return DefaultTitle;

                return DeviceDto.ShortDescription;
            }
        }

        /// <summary>
        /// Pois is read whenever DeviceDto is set, so it must be non-null then.
        /// </summary>
        public virtual string NumOfPointsOfInterest =>
            DeviceDto?.Pois.Any() == true
                ? $"{DeviceDto.Pois.Count} {MyStrings.PointsOfInterest}"
                : AppResources.Compass_NoPointsOfInterestFound;

        public virtual bool HighAccuracy
        {
            get => _highAccuracy;
            set => SetProperty(ref _highAccuracy, value);
        }

        public virtual double Heading
        {
            get => _heading;
            set => SetProperty(ref _heading, value);
        }

        public virtual double ImageRotation
        {
            get => _imageRotation;
            set => SetProperty(ref _imageRotation, value);
        }

        public virtual string CompassPoint
        {
            get => _compassPoint;
            set => SetProperty(ref _compassPoint, value);
        }

        public virtual string AccessibilityCompassPoint
        {
            get => _accessibilityCompassPoint;
            set => SetProperty(ref _accessibilityCompassPoint, value);
        }

        public virtual ShPoiDto PointOfInterest
        {
            get => _pointOfInterest;
            set => SetProperty(ref _pointOfInterest, value);
        }

        public virtual string PointOfInterestDescription
        {
            get => _pointOfInterestDescription;
            set => SetProperty(ref _pointOfInterestDescription, value);
        }

        public virtual string PointOfInterestDirection
        {
            get => _pointOfInterestDirection;
            set => SetProperty(ref _pointOfInterestDirection, value);
        }

        public virtual bool TechnicianMode
        {
            get => _technicianMode;
            set
            {
                if (SetProperty(ref _technicianMode, value))
                    RaisePropertyChanged(nameof(Title));
            }
        }

        public virtual ShDeviceDto DeviceDto
        {
            get => _deviceDto;
            set
            {
                if (SetProperty(ref _deviceDto, value))
                {
                    RaisePropertyChanged(nameof(Title));
                    RaisePropertyChanged(nameof(NumOfPointsOfInterest));
                }
            }
        }

        public virtual bool CanExecuteAddPoiCommand
        {
            get => _canExecuteAddPoiCommand;
            set => SetProperty(ref _canExecuteAddPoiCommand, value);
        }

        public virtual bool CanExecuteDelPoiCommand
        {
            get => _canExecuteDelPoiCommand;
            set => SetProperty(ref _canExecuteDelPoiCommand, value);
        }

        public virtual DelegateCommand AddPoiCommand { get; }

        public virtual DelegateCommand DelPoiCommand { get; }

        public virtual DelegateCommand StartCommand { get; }

        public virtual DelegateCommand StopCommand { get; }

        public CompassViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService, DeviceMenuViewModel.CommandId.Compass)
        {
            _highAccuracy = HIGH_ACCURACY;

            StartCommand = new DelegateCommand(ExecuteStartCommand);
            StopCommand = new DelegateCommand(ExecuteStopCommand);

            // Proposes a new POI at the current heading. Convert.ToInt32 rounds halves to even, so
            // 10.5 becomes 10 and 11.5 becomes 12. The command is enabled only while no POI is
            // matched.
            AddPoiCommand = new DelegateCommand(async () =>
                await NavigationService.NavigateAsync("PoiPropertiesPage",
                    new NavigationParameters
                    {
                        { "DeviceIdentifierParameter", DeviceDto.Identifier },
                        { "PointOfInterestParameter",
                            new ShPoiDto {DeviceId = DeviceDto.DevId, Azimuth = Convert.ToInt32(Heading), Poi = new ShDeviceDto()} }
                    }))
                .ObservesCanExecute(() => CanExecuteAddPoiCommand);
            // Opens the same page with the matched POI. The command is enabled only while one is
            // matched.
            DelPoiCommand = new DelegateCommand(async () =>
                await NavigationService.NavigateAsync("PoiPropertiesPage",
                    new NavigationParameters
                    {
                        { "DeviceIdentifierParameter", DeviceDto.Identifier },
                        { "PointOfInterestParameter", PointOfInterest }
                    }))
                .ObservesCanExecute(() => CanExecuteDelPoiCommand);

            _deviceTimer = new DeviceTimer(() => { AudioPlayer.PlayFromAssembly(BeepSound); }, TimeSpan.FromSeconds(1), true);
        }

        /// <summary>
        /// Saves the accuracy choice, detaches from ShDevice and the compass, and nulls the timer,
        /// so later property changes skip the beep.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            HIGH_ACCURACY = HighAccuracy;
            ShDevice.Current.PropertyChanged -= OnShDevicePropertyChanged;
            StopCommand.Execute();
            _deviceTimer?.Stop();
            _deviceTimer = null;
        }

        public override void AutoInitialize(INavigationParameters parameters)
        {
            base.AutoInitialize(parameters);

            AutoInitialize<bool>(parameters, "TechnicianMode");
            AutoInitialize<ShDeviceDto>(parameters, "DeviceDto");
        }

        /// <summary>
        /// A DeviceDto passed as a navigation parameter is shown as is. Without one, the view
        /// follows ShDevice.Current and resyncs whenever its DeviceDto changes.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (DeviceDto != null)
                SyncWithShDevice(DeviceDto);
            else
            {
                SyncWithShDevice(ShDevice.Current.DeviceDto);
                ShDevice.Current.PropertyChanged += OnShDevicePropertyChanged;
            }
        }

        private void OnShDevicePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ShDevice.DeviceDto)))
                SyncWithShDevice(ShDevice.Current.DeviceDto);
        }

        private void ExecuteStartCommand()
        {
            try
            {
                // The guard keeps the reading handler from being attached twice.
                if (Compass.IsMonitoring)
                    return;

                // Refreshes rotation, compass point and POI match from the last heading before new
                // readings arrive.
                RaisePropertyChanged(nameof(Heading));
                Compass.ReadingChanged += OnCompassReadingChanged;
                // The second argument turns on the library's low-pass filter, which smooths the
                // readings.
                Compass.Start(SensorSpeed.UI, true);

                // The intro toast and its timestamp are skipped in technician mode. Announcements
                // are also suppressed there.
                if (!TechnicianMode)
                {
                    ToastService.LongAlert(MyStrings.CompassIntro);
                    _compassIntroTime = DateTime.Now;
                }
            }
            catch (FeatureNotSupportedException)
            {
                ToastService.LongAlert("Compass feature not supported on device");
            }
            catch (Exception ex)
            {
                ToastService.LongAlert($"Compass error: {ex}");
            }
        }

        private void ExecuteStopCommand()
        {
            try
            {
                if (!Compass.IsMonitoring)
                    return;

                Compass.ReadingChanged -= OnCompassReadingChanged;
                Compass.Stop();
            }
            catch (FeatureNotSupportedException)
            {
                ToastService.LongAlert("Compass feature not supported on device");
            }
            catch (Exception ex)
            {
                ToastService.LongAlert($"Compass error: {ex}");
            }
        }

        /// <summary>
        /// Raising Heading reruns the POI match against the new device's list, using the last known
        /// heading.
        /// </summary>
        private void SyncWithShDevice(ShDeviceDto deviceDto)
        {
            DeviceDto = deviceDto;
            RaisePropertyChanged("Title");
            RaisePropertyChanged(nameof(NumOfPointsOfInterest));
            RaisePropertyChanged(nameof(Heading));
            PointOfInterestDescription = string.Empty;
            PointOfInterestDirection = string.Empty;
        }

        private void OnCompassReadingChanged(object sender, CompassChangedEventArgs e)
        {
            Heading = e.Reading.HeadingMagneticNorth;
        }

        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);

            if (args.PropertyName != null)
            {
                if (args.PropertyName.Equals(nameof(DeviceDto)))
                    Console.WriteLine($"{GetType().Name}: {DeviceDto?.Pois.Count ?? -1} points of interest");

                // Order matters here. CompassPoint must be updated before LocatePointOfInterest,
                // because the direction text copies it. LocatePointOfInterest also fills the
                // description and direction before PointOfInterest changes, so the announcement
                // built from that change reads current text.
                if (args.PropertyName.Equals(nameof(Heading)))
                {
                    // Negated so the rose image turns against the device and keeps north fixed on
                    // screen.
                    ImageRotation = -1 * Heading;

                    CompassPoint = DegreesToCompassPointConverter.DegreesToCompassPoint(Heading, DegreesToCompassPointConverter.WindCompassRose(HighAccuracy));

                    AccessibilityCompassPoint = DegreesToCompassPointConverter.DegreesToCompassPoint(Heading, 4);

                    PointOfInterest = LocatePointOfInterest();
                    CanExecuteAddPoiCommand = PointOfInterest == null;
                    CanExecuteDelPoiCommand = PointOfInterest != null;
                }

                // SetProperty raises only on change, so the immediate beep plays once on entering
                // a POI. The timer then repeats it every second until no POI matches.
                if (args.PropertyName.Equals(nameof(PointOfInterest)))
                {
                    if (PointOfInterest != null)
                    {
                        AudioPlayer.PlayFromAssembly(BeepSound);
                        _deviceTimer?.Start();
                    }
                    else
                        _deviceTimer?.Stop();
                }

                // Speaks the POI text while one is matched, and otherwise the coarse compass
                // point.
                if (args.PropertyName.Equals(nameof(AccessibilityCompassPoint)) || args.PropertyName.Equals(nameof(PointOfInterest)))
                {
                    var anounceText = PointOfInterest != null ? $"{PointOfInterestDescription},{Environment.NewLine}{PointOfInterestDirection}" : AccessibilityCompassPoint;

                    // Only the first announcement after the intro toast is held back. If it comes
                    // within 3.5 s of the intro, it waits the full delay, not just the remainder.
                    // The timestamp is then cleared.
                    if (_compassIntroTime != null)
                    {
                        if (_compassIntroTime + CompassIntroDelay > DateTime.Now)
                            await Task.Delay(CompassIntroDelay);

                        _compassIntroTime = null;
                    }

                    if (!TechnicianMode) 
                        ToastService.ShortAlert(anounceText, true);
                }
            }
        }

        private static class MyStrings
        {
            public static string CompassIntro => AppResources.Compass_Intro;
            public static string PointsOfInterest => AppResources.Compass_PointsOfInterest;
        }

        /// <summary>
        /// The first POI in list order that matches wins. The text fields are cleared first, so a
        /// miss leaves them empty.
        /// </summary>
        private ShPoiDto LocatePointOfInterest()
        {
            PointOfInterestDescription = string.Empty;
            PointOfInterestDirection = string.Empty;

            if (DeviceDto != null)
                foreach (var poi in DeviceDto.Pois)
                {
                    if (IsPointingTo(poi, true))
                    {
                        PointOfInterestDescription = poi.Poi.ShortDescription ?? "";
                        // Yards are metres × 1.094. For example, 100 m shows as 109 yd.
                        PointOfInterestDirection = !Settings.Instance.ImperialUnits ? $"{CompassPoint}, {poi.Distance:F0} {Translator.Meters}" : $"{CompassPoint}, {poi.Distance*1.094m:F0} {Translator.Yards}";
                        return poi;
                    }
                }

            return null;
        }

        /// <summary>
        /// Tests whether Heading falls within ±PoiCompassTolerance of the POI azimuth, wrapping at
        /// north. For example, with azimuth 5 and tolerance 10, it matches [0,15] and then
        /// [355,360]. With azimuth 355, it matches [345,360] and then [0,5]. A POI without an
        /// azimuth never matches.
        /// </summary>
        private bool IsPointingTo(ShPoiDto poi, bool highAccuracy)
        {
            const int LEFT_TO = 360;
            double from, to;
            int aZero;

            if (!poi.Azimuth.HasValue)
                return false;

            aZero = AppSettings.Instance.PoiCompassTolerance;

            // The primary window is clamped to [0,360]. The part that spills past either end is
            // checked in the two blocks below.
            from = Math.Max((double)poi.Azimuth.Value - aZero, 0);
            to = Math.Min((double)poi.Azimuth.Value + aZero, 360);

            if (Heading >= from && Heading <= to)
                return true;

            if (poi.Azimuth - aZero < 0)
            {
                from = 360 - (aZero - (double)poi.Azimuth.Value);
                to = 360;

                if (Heading >= from && Heading <= to)
                    return true;
            }

            if (poi.Azimuth + aZero > LEFT_TO)
            {
                from = 0;
                to = (double)poi.Azimuth.Value + aZero - LEFT_TO;

                if (Heading >= from && Heading <= to)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The new accuracy only takes effect on the next heading change, when CompassPoint is
        /// recomputed.
        /// </summary>
        protected override void OnExecuteToolsCommand()
        {
            HighAccuracy = !HighAccuracy;
            ToastService.ShortAlert(HighAccuracy ? "High compass accuracy" : "Default compass accuracy");
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            // Silences the repeating beep while the page is not shown.
            _deviceTimer?.Stop();
        }
    }
}
