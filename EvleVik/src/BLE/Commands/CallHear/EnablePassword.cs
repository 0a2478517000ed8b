using EvleVik.BLE.Commands.BasedOnCH;

namespace EvleVik.BLE.Commands.CallHear
{
    public class EnablePassword : CallHearCommand
    {
        private readonly bool fnv;

        public EnablePassword(Devices.CallHear callHear, bool enabled) : base(callHear)
        {
            this.fnv = enabled;
        }

        #region Implementation of CallHearCommand

        /// <summary>
        /// Enabling sends no password; disabling must prove the current one.
        /// </summary>
        public override bool IsPasswordProtected
        {
            get
            {
                return !this.Enabled;
            }
        }

        #endregion

        #region Implementation of BasedOnCHCommand

        protected override byte CallHearCmd
        {
            get
            {
                // Opcode 3 turns protection on, opcode 4 turns it off.
                return this.Enabled ? (byte) 3 : (byte) 4;
            }
        }

        #endregion

        #region Implementation of BleCommand

        public override string DisplayName
        {
            get
            {
                return this.Enabled ? "Enabled Password" : "Disabled Password";
            }
        }

        public override byte[] BleCommandData()
        {
            // Password is appended only when disabling, because IsPasswordProtected is true only
            // in that case.
            return BasedOnCHCommand.EncodeCommand(this.CallHearCmd, this.IsPasswordProtected ? this.Password : (string) null, null);
        }

        #endregion

        public virtual bool Enabled
        {
            get
            {
                return this.fnv;
            }
        }
    }
}
