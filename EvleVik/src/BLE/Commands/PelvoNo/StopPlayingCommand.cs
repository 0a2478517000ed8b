using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands.PelvoNo
{
    public class StopPlayingCommand : BleCommand
    {
        public StopPlayingCommand(Devices.PelvoNo pelvoNo) : base(pelvoNo)
        { }


        #region BLE Commands
        public override byte[] BleCommandData()
        {
            // The whole payload is this single opcode byte; no password or parameters are sent.
            return new byte[]{ 0x60 };
        }
        #endregion
    }
}
