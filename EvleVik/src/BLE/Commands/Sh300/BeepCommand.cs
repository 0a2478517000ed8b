namespace EvleVik.BLE.Commands.Sh300
{
    public class BeepCommand : Sh300Command
    {
        public enum Beeper
        {
            InternalBeeper = 10,
            ExternalBeeper = 11
        }

        private readonly Beeper _beeper;
        private readonly byte _volume;
        
        public BeepCommand(Devices.Sh300 sh300, Beeper beeper, byte volume = 0) : base(sh300)
        {
            _beeper = beeper;
            _volume = volume;
        }

        #region BLE Commands
        /// <summary>
        /// Payload is three fixed header bytes, then the beeper id (10 internal, 11 external) and
        /// the volume, which defaults to 0.
        /// </summary>
        public override byte[] BleCommandData()
        {
            return new byte[]{ 0x00, 0x00, 0x01, (byte) this._beeper, this._volume };
        }
        #endregion
    }
}
