/*
 * Describes a beacon scanner that reports whether it is scanning and offers found beacons as an
 * observable stream.
 */
using System;

namespace EvleVik.BLE.Beacon
{
    public interface IBeaconManager
    {
        bool IsScanning { get; }

        IObservable<XamBeacon> Scan();
    }
}
