using EvleVik.BLE.Devices;
using EvleVik.Features.Maps.Services;
using EvleVik.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Ioc;
using Xamarin.Essentials;

namespace EvleVik.BLE.GpsMonitoring
{
    /// <summary>
    /// Since devices have a GPS monitoring option, no point in passing around one device instance.
    /// The UI changes are not limited to one view/viewmodel either.
    /// Therefore, GpsMonitor is a singleton that activates/deactivates the device(s).
    /// </summary>
    internal class GpsMonitor : IGpsMonitor, IGpsListener
    {
        /// <summary>
        /// Both dwell timers compare against this, so the phone must stay 2.5 s inside (or outside)
        /// before a device is activated (or deactivated); samples arriving faster than that only
        /// run the timer.
        /// </summary>
        private static TimeSpan MinimumElapsedTime { get; } = TimeSpan.FromMilliseconds(2500.0);

        private readonly IGpsService
            GpsService = ((Prism.PrismApplicationBase)Xamarin.Forms.Application.Current).Container.Resolve<IGpsService>();

        private readonly HashSet<IBleDevice> _bleDevices = new HashSet<IBleDevice>();

        private Location? _lastKnownLocation;

        public virtual async Task Register(IBleDevice bleDevice)
        {
            // A duplicate is reported but not rejected: its monitor data is still reset below,
            // restarting both dwell timers.
            if (!_bleDevices.Add(bleDevice))
            {
                TrackError("bleDevice is already present in the HashSet.");
            }

            bleDevice.GpsMonitorData = new GpsMonitorData();

            // The first registration, or any while the service is idle, starts listening;
            // otherwise the new device is checked at once against the last location instead of
            // waiting for the next fix.
            if (_bleDevices.Count == 1 || !GpsService.IsListening)
            {
                await GpsService.StartListeningAsync(this);
            }
            else if (GpsService.LastKnownLocation != null)
            {
                // A single device's check must not pick the current device here, so its candidate
                // is thrown away.
                IBleDevice? unused = null;

                OnGeolocationChanged(GpsService.LastKnownLocation, bleDevice, ref unused);
            }
        }

        public virtual async Task UnRegister(IBleDevice bleDevice)
        {
            if (!_bleDevices.Remove(bleDevice))
            {
                TrackError("bleDevice is is not found in the HashSet.");
            }

            // Timers are stopped before the data is dropped; the null-conditional covers a device
            // whose data was already cleared.
            bleDevice.GpsMonitorData?.InsideActivationRegion.Stop();
            bleDevice.GpsMonitorData?.OutsideActivationRegion.Stop();

            bleDevice.GpsMonitorData = null;

            // Listening stops only when no device is left.
            if (!_bleDevices.Any())
            {
                await GpsService.StopListeningAsync(this);
            }
        }

        public virtual void GeolocationChanged(Location location, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            _lastKnownLocation = location;

            // Iterates a copy so Register or UnRegister during a location update cannot change the
            // set being enumerated.
            IBleDevice[] bleDevices = _bleDevices.ToArray();

            IBleDevice? candidate = null;

            foreach (IBleDevice bleDevice in bleDevices)
            {
                OnGeolocationChanged(location, bleDevice, ref candidate);
            }

            // The nearest active device becomes current only if it differs, so repeated fixes
            // don't re-set the same device.
            if (candidate != null && !candidate.Identifier.Equals(ShDevice.Current.Identifier))
            {
                ShDevice.Current.Set(candidate, ShDevice.Reason.ByGpsMonitor);
            }
        }

        /// <summary>
        /// Updates one device's dwell timers and active state, and replaces candidate when this
        /// device is active and nearer. Exceptions are reported, not rethrown, so one device cannot
        /// stop the others.
        /// </summary>
        private static void OnGeolocationChanged(Location location, IBleDevice bleDevice, ref IBleDevice? candidate)
        {
            try
            {
                if (bleDevice.DeviceDto?.DevGpsMonitoring != true)
                {
                    return;
                }

                Location? devLocation = bleDevice.DeviceDto.Location;

                if (devLocation == null)
                {
                    return;
                }

                GpsMonitorData? data = bleDevice.GpsMonitorData;

                if (data == null)
                {
                    return;
                }

                data.Samples++;
                // The distance comes back in kilometres; for example 0.042 km is stored as 42 m.
                data.DistanceToMe = Location.CalculateDistance(location, devLocation, DistanceUnits.Kilometers) * 1000.0;

                double? meters = data.DistanceToMe, radius = bleDevice.DeviceDto.DevGpsActivationRadius;

                // A null radius always falls through to the outside branch, so such a device is
                // never activated.
                if (meters < radius && meters != null && radius != null)
                {
                    if (!data.InsideActivationRegion.IsRunning)
                    {
                        data.InsideActivationRegion.Restart();
                    }

                    // Entering stops the outside timer only after the dwell, so a brief step
                    // inside leaves the outside timer running.
                    if (data.InsideActivationRegion.Elapsed >= MinimumElapsedTime)
                    {
                        data.OutsideActivationRegion.Stop();

                        data.IsActive = true;

                        // The candidate was set by this same method only after its data was
                        // checked, so its data is not null here.
                        if (candidate == null || candidate.GpsMonitorData!.DistanceToMe > data.DistanceToMe)
                        {
                            candidate = bleDevice;
                        }
                    }
                }
                else
                {
                    if (!data.OutsideActivationRegion.IsRunning)
                    {
                        data.OutsideActivationRegion.Restart();
                    }

                    if (data.OutsideActivationRegion.Elapsed >= MinimumElapsedTime)
                    {
                        data.InsideActivationRegion.Stop();

                        data.IsActive = false;

                        // Only the device that is current gets cleared; deactivating others leaves
                        // the current one alone.
                        if (bleDevice.Identifier.Equals(ShDevice.Current.Identifier))
                        {
                            ShDevice.Current.Set(null, ShDevice.Reason.ByGpsMonitor);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                Crashes.TrackError(error);
            }
        }

        private static void TrackError(string message)
        {
            Crashes.TrackError(new GpsMonitorException(message));
        }
    }
}
