using EvleVik.BLE.Commands.BasedOnCH;

namespace EvleVik.BLE.Commands.CallHear
{
    public class ChangePassword : CallHearCommand
    {
        private string fnu;

        public ChangePassword(Devices.CallHear callHear) : base(callHear)
        {
        }

        #region Implementation of CallHearCommand

        public override bool IsPasswordProtected
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Implementation of BasedOnCHCommand

        protected override byte CallHearCmd
        {
            get
            {
                return 5;
            }
        }

        #endregion

        #region Implementation of BleCommand

        public override string DisplayName
        {
            get
            {
                return "Change Password";
            }
        }

        /// <summary>
        /// Frame carries the current password for authentication, then the new password encoded as
        /// two bytes of parameters.
        /// </summary>
        public override byte[] BleCommandData()
        {
            return BasedOnCHCommand.EncodeCommand(this.CallHearCmd, this.Password, BasedOnCHCommand.EncodePassword(this.NewPassword));
        }

        #endregion

        /// <summary>
        /// Must be a 4-character hex string before encoding, or EncodePassword throws
        /// ArgumentException.
        /// </summary>
        public virtual string NewPassword
        {
            get
            {
                return this.fnu;
            }
            set
            {
                this.fnu = value;
            }
        }
    }
}
