using Android.App;
using Android.OS;
using EvleVik.BLE.Beacon;
using EvleVik.Droid.PlatformSpecific;
using EvleVik.Droid.PlatformSpecific.Location;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.XfEssentials;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace EvleVik.Droid
{
    [Activity(Label = "EvleVik", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The CurrentActivity plugin gets this activity before Forms starts.
            CrossCurrentActivity.Current.Init(this, bundle);
            Forms.Init(this, bundle);

            // All services are registered, and Shiny is started, before LoadApplication, so they
            // exist by the time App is constructed.
            DependencyService.Register<IToast, AndroidToast>();
            DependencyService.Register<ILocale, AndroidLocale>();
            DependencyService.Register<IFontScale, FontScale>();
            DependencyService.Register<IOpenExternalApp, OpenExternalApp>();
            DependencyService.Register<IPhoneIdentifier, PhoneIdentifier>();
            DependencyService.Register<IBeaconManager, BeaconManager>();
            DependencyService.Register<IGps, AndroidGps>();

            global::Shiny.ShinyHost.Init(new EvleVik.Shiny.MyShinyStartup());
            LoadApplication(new App(new AndroidInitializer()));
        }
    }
}
