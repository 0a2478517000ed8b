/*
 * Describes one command sent to a BLE device. NextCommand lets commands form a chain, and Send
 * reports the outcome through a callback that receives the command and a bool.
 */
using EvleVik.BLE.Devices;
using System;

namespace EvleVik.BLE.Commands
{
    public interface IBleCommand : IDisposable
    {
        IBleDevice BleDevice { get; }

        bool IsPasswordProtected { get; }

        IBleCommand NextCommand { get; set; }

        bool CancelConnection { get; set; }

        string DisplayName { get; }

        bool Verbose { get; set; }

        bool IsNullCommand();

        void Send(Action<BleCommand,bool> commandSentCallback);
    }
}
