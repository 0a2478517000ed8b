/*
 * Wraps a beacon scan sequence and tracks whether a scan is active.
 */
using System;
using System.Reactive.Linq;
using EvleVik.BLE.Beacon;

namespace EvleVik.Droid.PlatformSpecific
{
    public class BeaconManager : IBeaconManager
    {
        public bool IsScanning { get; private set; }

        public IObservable<XamBeacon> Scan()
        {
            // The flag is set when Scan is called, not when the sequence is subscribed. Finally
            // clears it when the sequence completes, fails or has its subscription disposed.
            IsScanning = true;

            return StartScanning()
                  .Finally(() => IsScanning = false);
        }


        protected IObservable<XamBeacon> StartScanning()
        {
            return Observable
                  .Create<XamBeacon>(new Func<IObserver<XamBeacon>, IDisposable>(ob => throw new NotImplementedException(GetType().FullName + ".StartScanning")));
        }
    }
}
