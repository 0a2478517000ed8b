namespace EvleVik.BLE.Commands.CallHear
{
    /// <summary>
    /// Sent without any password, using the base encoding with opcode 6.
    /// </summary>
    public class ResetPasswords : CallHearCommand
    {
        public ResetPasswords(Devices.CallHear callHear) : base(callHear)
        { }

        #region Implementation of CallHearCommand

        public override bool IsPasswordProtected
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Implementation of BasedOnCHCommand

        protected override byte CallHearCmd
        {
            get
            {
                return 6;
            }
        }

        #endregion

        #region Implementation of BleCommand

        public override string DisplayName
        {
            get
            {
                return "Reset Passwords";
            }
        }

        #endregion
    }
}
