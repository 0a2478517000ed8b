using System;
using Prism.Mvvm;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models.Enums;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;

namespace EvleVik.Features.Settings.Models;

/// <summary>
/// Process-wide user preferences bound by the UI; the single instance is created lazily from the
/// stored JSON on first access to Instance.
/// </summary>
public class Settings : BindableBase
{
    /// <summary>
    /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first reads still
    /// produce one instance.
    /// </summary>
    private static readonly Lazy<Settings> Lazy = new(GetFromPreferences);
    public static Settings Instance => Lazy.Value;

    private OSAppTheme _appTheme;
    private string _cultureInfoName = DefaultCultureInfoName;
    private TextSize _textSize;
    private UnitOfMeasure _unitOfMeasure;
    private Xamarin.Essentials.GeolocationAccuracy _geolocationAccuracy = Xamarin.Essentials.GeolocationAccuracy.Medium;
    private string _ttsLocale;
    private bool _searchBox;
    private double _nearbyRadius = 10.00d;
    private bool _showNearbyClusterNodes;
    private bool _showNearbyFlatRegions;
    private bool _lightRailAutoBeep;
    private bool _soundNotification = true;
    private bool _vibrationNotification = true;
    private bool _allowPushNotification = true;
    private bool _keepScreenOn = true;
    private bool _transit = true;
    private PelvoNoAudioPlayingMethod _pelvoNoAudioPlayingMethod;
    private bool _autoPlayAudio;
    private double _transitNearbyStopsRadius = 1;
    private int _transitPreviewInterval = 30;

    /// <summary>
    /// Private so only Instance and Json.NET, which can invoke non-public constructors, create
    /// instances; field initializers still supply defaults for keys absent from the JSON.
    /// </summary>
    private Settings()
    {
    }

    /// <summary>
    /// The stored key differs from the property name, so renaming this attribute makes previously
    /// saved culture names load as the default.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("cultureInfoName_v533")]
    public virtual string CultureInfoName
    {
        get => _cultureInfoName;
        set
        {
            // Ordinal comparison means a change in letter case still counts as a new value and
            // triggers a culture switch.
            if (string.Equals(_cultureInfoName, value, StringComparison.Ordinal)) return;
            SetProperty(ref _cultureInfoName, value);
        }
    }

    /// <summary>
    /// Evaluated for each new instance through the field initializer, including during
    /// deserialization, so the device lookup runs even when a saved culture exists.
    /// </summary>
    private static string DefaultCultureInfoName
    {
        get
        {
            try
            {
                var installedUiCulture = LocaleService.InstalledUiCulture;
                foreach (var language in XfLanguage.Languages)
                {
                    // An installed culture matches a supported language by full culture name, ISO
                    // name or alternate name, ignoring case; the first match in list order wins.
                    if (string.Equals(installedUiCulture, language.CultureName, StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(installedUiCulture, language.IsoLanguageName, StringComparison.CurrentCultureIgnoreCase)
                        || string.Equals(installedUiCulture, language.AltLanguageName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Caches the match so a later failure in the lookup can fall back to the
                        // last detected language instead of "en".
                        Xamarin.Essentials.Preferences.Set(nameof(DefaultCultureInfoName), language.CultureName);
                        return language.CultureName;
                    }
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return Xamarin.Essentials.Preferences.Get(nameof(DefaultCultureInfoName), "en");
            }

            // No supported language matched, so English is used without updating the cached value.
            return "en";
        }
    }

    public virtual OSAppTheme AppTheme
    {
        get => _appTheme;
        set
        {
            if (_appTheme == value) return;
            SetProperty(ref _appTheme, value);
            // UserAppTheme depends on AppTheme, so bindings to it must be told separately.
            RaisePropertyChanged(nameof(UserAppTheme));
        }
    }

    /// <summary>
    /// Unspecified means follow the system theme.
    /// </summary>
    public virtual OSAppTheme UserAppTheme => AppTheme != OSAppTheme.Unspecified ? AppTheme : Device.PlatformServices.RequestedTheme;

    public virtual TextSize TextSize
    {
        get => _textSize;
        set
        {
            if (_textSize == value) return;
            SetProperty(ref _textSize, value);
        }
    }

    public virtual UnitOfMeasure UnitOfMeasure
    {
        get => _unitOfMeasure;
        set
        {
            if (_unitOfMeasure == value) return;
            SetProperty(ref _unitOfMeasure, value);
            // ImperialUnits is derived from this value and needs its own notification.
            RaisePropertyChanged(nameof(ImperialUnits));
        }
    }

    public virtual Xamarin.Essentials.GeolocationAccuracy GeolocationAccuracy
    {
        get => _geolocationAccuracy;
        set
        {
            if (_geolocationAccuracy == value) return;
            SetProperty(ref _geolocationAccuracy, value);
        }
    }

    public virtual string TtsLocale
    {
        get => _ttsLocale;
        set
        {
            if (string.Equals(_ttsLocale, value, StringComparison.Ordinal)) return;
            SetProperty(ref _ttsLocale, value);
        }
    }

    public virtual bool SearchBox
    {
        get => _searchBox;
        set
        {
            if (_searchBox == value) return;
            SetProperty(ref _searchBox, value);
        }
    }

    public virtual double NearbyRadius
    {
        get => _nearbyRadius;
        set
        {
            if (_nearbyRadius == value) return;
            SetProperty(ref _nearbyRadius, value);
        }
    }

    public virtual bool ShowNearbyClusterNodes
    {
        get => _showNearbyClusterNodes;
        set
        {
            if (_showNearbyClusterNodes == value) return;
            SetProperty(ref _showNearbyClusterNodes, value);
        }
    }

    public virtual bool ShowNearbyFlatRegions
    {
        get => _showNearbyFlatRegions;
        set
        {
            if (_showNearbyFlatRegions == value) return;
            SetProperty(ref _showNearbyFlatRegions, value);
        }
    }

    public virtual bool LightRailAutoBeep
    {
        get => _lightRailAutoBeep;
        set
        {
            if (_lightRailAutoBeep == value) return;
            SetProperty(ref _lightRailAutoBeep, value);
        }
    }

    public virtual bool SoundNotification
    {
        get => _soundNotification;
        set
        {
            if (_soundNotification == value) return;
            SetProperty(ref _soundNotification, value);
        }
    }

    public virtual bool VibrationNotification
    {
        get => _vibrationNotification;
        set
        {
            if (_vibrationNotification == value) return;
            SetProperty(ref _vibrationNotification, value);
        }
    }

    public virtual bool AllowPushNotification
    {
        get => _allowPushNotification;
        set
        {
            if (_allowPushNotification == value) return;
            SetProperty(ref _allowPushNotification, value);
        }
    }

    public virtual bool KeepScreenOn
    {
        get => _keepScreenOn;
        set
        {
            if (_keepScreenOn == value) return;
            SetProperty(ref _keepScreenOn, value);
        }
    }

    public virtual bool Transit
    {
        get => _transit;
        set
        {
            if (_transit == value) return;
            SetProperty(ref _transit, value);
        }
    }

    public virtual PelvoNoAudioPlayingMethod PelvoNoAudioPlayingMethod
    {
        get => _pelvoNoAudioPlayingMethod;
        set
        {
            if (_pelvoNoAudioPlayingMethod == value) return;
            SetProperty(ref _pelvoNoAudioPlayingMethod, value);
        }
    }

    public virtual bool AutoPlayAudio
    {
        get => _autoPlayAudio;
        set
        {
            if (_autoPlayAudio == value) return;
            SetProperty(ref _autoPlayAudio, value);
        }
    }

    public virtual double TransitNearbyStopsRadius
    {
        get => _transitNearbyStopsRadius;
        set
        {
            if (_transitNearbyStopsRadius == value) return;
            SetProperty(ref _transitNearbyStopsRadius, value);
        }
    }

    public virtual int TransitPreviewInterval
    {
        get => _transitPreviewInterval;
        set
        {
            if (_transitPreviewInterval == value) return;
            SetProperty(ref _transitPreviewInterval, value);
        }
    }

    /// <summary>
    /// Has no setter; Json.NET fills the existing list when loading. Changes to its contents raise
    /// no notification and are stored only on the next SetToPreferences.
    /// </summary>
    public virtual System.Collections.Generic.List<string> TransitFavorites { get; set; } = new();

    private bool _useBarrel = true;

    public virtual bool UseBarrel
    {
        get => _useBarrel;
        set
        {
            if (_useBarrel == value) return;
            SetProperty(ref _useBarrel, value);
        }
    }

    private bool _verboseBarrel;
    public virtual bool VerboseBarrel
    {
        get => _verboseBarrel;
        set
        {
            if (_verboseBarrel == value) return;
            SetProperty(ref _verboseBarrel, value);
        }
    }

    public virtual bool ImperialUnits => UnitOfMeasure == UnitOfMeasure.Mile;

    /// <summary>
    /// Metres in the unit the distance converter reads: kilometres, or miles with imperial units.
    /// </summary>
    public virtual double KilometersOrMiles(double meters) => meters / (ImperialUnits ? 1609.344 : 1000d);
    
    /// <summary>
    /// Lets callers refresh bindings for values that changed without going through a setter, such
    /// as TransitFavorites or the system theme behind UserAppTheme.
    /// </summary>
    public virtual void ForcePropertyChanged(string propertyName)
    {
        RaisePropertyChanged(propertyName);
    }

    /// <summary>
    /// Side effects live here rather than in the setters so they also run when ForcePropertyChanged
    /// names these properties.
    /// </summary>
    protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
    {
        base.OnPropertyChanged(args);
        // Applies the chosen culture immediately, so the running UI switches language without a
        // restart.
        if (string.Equals(args.PropertyName, nameof(CultureInfoName))) LocaleService.SetCurrentCultureInfo(CultureInfoName);
        if (string.Equals(args.PropertyName, nameof(TextSize))) MessagingCenter.Send<object, TextSize>(this, nameof(TextSize), TextSize);
    }

    private static Settings GetFromPreferences()
    {
        try
        {
            // With nothing stored the empty string deserializes to null, and a fresh default
            // instance is used.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(Xamarin.Essentials.Preferences.Get(nameof(Settings), string.Empty)) ?? new Settings();
        }
        catch (Exception e)
        {
            // Corrupt stored JSON is logged and replaced by defaults; it is overwritten only when
            // SetToPreferences is next called.
            Console.WriteLine(e);
            return new();
        }
    }

    /// <summary>
    /// Stores the whole object as one JSON value under the key "Settings"; setters do not call
    /// this, so changes persist only when a caller does.
    /// </summary>
    public virtual Settings SetToPreferences()
    {
        var valueAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(this);
        Xamarin.Essentials.Preferences.Set(nameof(Settings), valueAsJson);
        return this;
    }
}
