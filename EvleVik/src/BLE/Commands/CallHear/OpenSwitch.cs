using EvleVik.BLE.Commands.BasedOnCH;

namespace EvleVik.BLE.Commands.CallHear
{
    public class OpenSwitch : CallHearCommand
    {
        public OpenSwitch(Devices.CallHear callHear) : base(callHear)
        { }

        #region Implementation of CallHearCommand

        public override bool IsPasswordProtected
        {
            get
            {
                return this.CallHear.HasPassword;
            }
        }

        #endregion

        #region Implementation of BasedOnCHCommand

        protected override byte CallHearCmd
        {
            get
            {
                return 1;
            }
        }

        #endregion

        #region Implementation of BleCommand

        public override string DisplayName
        {
            get
            {
                return "Open Door";
            }
        }

        /// <summary>
        /// When the device has no password, "0000" is sent in its place so the frame length stays
        /// the same.
        /// </summary>
        public override byte[] BleCommandData()
        {
            // Fixed parameter bytes appended after the password.
            var cmdParams = new byte[] {0, 10};
            return BasedOnCHCommand.EncodeCommand(this.CallHearCmd, this.CallHear.HasPassword ? this.Password : BasedOnCHCommand.EmptyPassword, cmdParams);
        }

        #endregion
    }
}
