namespace EvleVik.Helpers.XfEssentials
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.AppCenter.Crashes;
    using EvleVik.Features.Settings.Models;
    using EvleVik.Resources;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public static class GeoLocatorHelper
    {
        private static IGps _gps;

        private static Location _fakeLocation;

        /// <summary>
        /// Resolved on first use. It stays null when the platform registers no IGps, and callers
        /// must allow for that.
        /// </summary>
        private static IGps Gps => _gps ?? (_gps = DependencyService.Get<IGps>());

        /// <summary>
        /// When this is set, location queries return it instead of asking the device. Set it to
        /// null to go back to the real position.
        /// </summary>
        public static Location FakeLocation
        {
            get => _fakeLocation;
            set
            {
                _fakeLocation = value;
                MessagingCenter.Send(new object(), XfMessages.FakeGpsChanged);
            }
        }

        public static async Task TurnOnGps()
        {
            try
            {
                // When there is no platform service, or GPS is already on, there is nothing to do.
                // A failed check is reported and then skipped, so a position can still be
                // attempted.
                if (Gps == null || Gps.IsGpsEnable())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return;
            }

            try
            {
                await Gps.TurnOnGps();
            }
            catch (NotImplementedException)
            {
                // Platforms that cannot switch GPS on in code fall back to opening the system
                // settings for the user.
                Gps.OpenSettings();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                Gps.OpenSettings();
            }
        }

        public static async Task<Location> GetLocationAsync(GeolocationAccuracy accuracy, CancellationToken cancelToken)
        {
            try
            {
                // GPS is turned on even when a simulated position will be returned.
                await TurnOnGps();

                if (FakeLocation != null)
                {
                    return FakeLocation;
                }

                // The default enum value means the caller has no preference, so the accuracy from
                // user settings is used.
                if (accuracy == default(GeolocationAccuracy))
                {
                    //This is the default value. 
                    accuracy = Settings.Instance.GeolocationAccuracy;
                }

                var location = await Geolocation.GetLocationAsync(
                                   new GeolocationRequest(accuracy, TimeSpan.FromSeconds(30)),
                                   cancelToken);

                // On cancellation the result is returned as it is, possibly null, rather than
                // being reported as a timeout.
                if (cancelToken.IsCancellationRequested)
                {
                    return location;
                }

                // When no fix arrives within 30 seconds, the query gives back null. That is
                // treated as a timeout so the user sees the generic location message.
                if (location == null)
                {
                    throw new TimeoutException();
                }

                return location;
            }
            catch (FeatureNotSupportedException)
            {
                // Each failure is rethrown as a plain Exception whose message is localized text
                // for the user. Only unexpected errors are reported to Crashes.
                throw new Exception(AppResources.LocationFeatureNotSupportedException);
            }
            catch (FeatureNotEnabledException)
            {
                throw new Exception(AppResources.LocationFeatureNotEnabledException);
            }
            catch (PermissionException)
            {
                throw new Exception(AppResources.LovationPermissionException);
            }
            catch (TimeoutException)
            {
                throw new Exception(AppResources.LocationException);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw new Exception(AppResources.LocationException);
            }
        }

        public static async Task<Location> GetLastKnownLocationAsync()
        {
            try
            {
                await TurnOnGps();

                // A null result means the device has no cached position.
                return FakeLocation ?? await Geolocation.GetLastKnownLocationAsync();
            }
            catch (FeatureNotSupportedException)
            {
                throw new Exception(AppResources.LocationFeatureNotSupportedException);
            }
            catch (FeatureNotEnabledException)
            {
                throw new Exception(AppResources.LocationFeatureNotEnabledException);
            }
            catch (PermissionException)
            {
                throw new Exception(AppResources.LovationPermissionException);
            }
            catch (TimeoutException)
            {
                throw new Exception(AppResources.LocationException);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw new Exception(AppResources.LocationException);
            }
        }
    }
}
