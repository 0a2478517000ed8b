using EvleVik.BLE.Commands.BasedOnCH;
using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands.CallHear
{
    /// <summary>
    /// Base for commands aimed at a CallHear device; keeps the typed device so subclasses can read
    /// its password state.
    /// </summary>
    public abstract class CallHearCommand : BasedOnCHCommand
    {
        private readonly Devices.CallHear fnt;

        public virtual Devices.CallHear CallHear
        {
            get
            {
                return this.fnt;
            }
        }

        #region Base class impl.

        /// <summary>
        /// Always the device's current password, read at encode time rather than captured when the
        /// command is built.
        /// </summary>
        public virtual string Password
        {
            get
            {
                return CallHear.Password;
            }
        }

        #endregion

        protected CallHearCommand(Devices.CallHear callHear) : base(callHear)
        {
            this.fnt = callHear;
        }
    }
}
