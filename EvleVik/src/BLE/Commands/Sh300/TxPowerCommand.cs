namespace EvleVik.BLE.Commands.Sh300
{
    public class TxPowerCommand : Sh300Command
    {

        /// <summary>
        /// Sentinel value 127, sent in place of a real power level.
        /// </summary>
        public const sbyte TxPowerQuery = 127;
        
        private readonly sbyte _txPower;
        
        public TxPowerCommand(Devices.Sh300 sh300, sbyte txPower) : base(sh300)
        {
            _txPower = txPower;
        }

        #region BLE Commands
        /// <summary>
        /// Payload is three header bytes, then the signed power level reinterpreted as a byte, so
        /// -4 is sent as 0xFC.
        /// </summary>
        public override byte[] BleCommandData()
        {
            return new byte[]{ 0x00, 0x00, 0x0B, (byte) this._txPower };
        }
        #endregion
    }
}
