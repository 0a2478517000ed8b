namespace EvleVik.BLE.Commands.CallHear
{
    /// <summary>
    /// Uses the base encoding, so the frame is the scrambling prefix plus opcode 2 with no
    /// password.
    /// </summary>
    public class DoorBell : CallHearCommand
    {
        public DoorBell(Devices.CallHear callHear) : base(callHear)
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
                return 2;
            }
        }

        #endregion

        #region Implementation of BleCommand

        public override string DisplayName
        {
            get
            {
                return "Door Bell";
            }
        }

        #endregion
    }
}
