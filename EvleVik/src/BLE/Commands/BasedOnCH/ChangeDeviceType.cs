using System;
using System.Text;
using EvleVik.BLE.Devices;
using EvleVik.BLE.Utils;

namespace EvleVik.BLE.Commands.BasedOnCH
{
    public class ChangeDeviceType : BasedOnCHCommand
    {
        private readonly BleDeviceType fnw;

        public virtual BleDeviceType BleDeviceType
        {
            get
            {
                return this.fnw;
            }
        }

        public ChangeDeviceType(Devices.BasedOnCH basedOnCH, BleDeviceType bleDeviceType) : base(basedOnCH)
        {
           this.fnw = bleDeviceType;
        }

        #region Implementation of BasedOnCHCommand

        protected override byte CallHearCmd
        {
            get
            {
                return 7;
            }
        }

        #endregion

        #region Implementation of BleCommand

        /// <summary>
        /// Sent without a password; the type code is two ASCII bytes.
        /// </summary>
        public override byte[] BleCommandData()
        {
            byte[] cmdParams;

            switch (this.BleDeviceType)
            {
                case BleDeviceType.CallHear:
                    cmdParams = Encoding.ASCII.GetBytes("CH");
                    break;

                case BleDeviceType.TrafficLight:
                    cmdParams = Encoding.ASCII.GetBytes("T0");
                    break;

                default:
                    // Only CallHear and TrafficLight have a code; any other type throws.
                    throw new ArgumentOutOfRangeException();
            }

            return BasedOnCHCommand.EncodeCommand(this.CallHearCmd, null, cmdParams);
        }

        #endregion
    }
}
