/*
 * Registers and unregisters a BLE device for GPS monitoring. Both calls are asynchronous and take
 * the device itself.
 */
using EvleVik.BLE.Devices;
using System.Threading.Tasks;

namespace EvleVik.BLE.GpsMonitoring
{
    public interface IGpsMonitor
    {
        Task Register(IBleDevice bleDevice);

        Task UnRegister(IBleDevice bleDevice);
    }
}
