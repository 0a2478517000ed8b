using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EvleVik.BLE.Devices;

namespace EvleVik.BLE.Commands.BasedOnCH
{
    /// <summary>
    /// Base for CH-family commands. Every frame starts with a two-byte prefix, then the opcode, an
    /// optional two-byte password and optional parameters.
    /// </summary>
    public abstract class BasedOnCHCommand : BleCommand
    {

        protected new static class Commands
        {
            public const byte OpenSwitch = 1;

            public const byte DoorBell = 2;

            public const byte PasswordEnabled = 3;

            public const byte PasswordDisabled = 4;

            public const byte PasswordChange = 5;

            public const byte PasswordReset = 6;

            public const byte Rename = 7;

        }

        protected const string EmptyPassword = "0000";

        protected BasedOnCHCommand(Devices.BasedOnCH basedOnCH) : base(basedOnCH)
        { }

        /// <summary>
        /// A reply counts as success only if it is exactly two bytes, echoes this command's opcode
        /// and carries status 1; anything else is a failure.
        /// </summary>
        protected override bool Succeeded(byte[] resultData)
        {
            if (resultData == null ||
                resultData.Length != 2 ||
                resultData[0] != this.CallHearCmd)
            {
                return false;
            }

            switch (resultData[1])
            {
                case 0:
                    return false;
                case 1:
                    return base.Succeeded(resultData);
                default:
                    return false;
            }
        }

        protected abstract byte CallHearCmd { get; }

        #region Implementation of BleCommand

        public override byte[] BleCommandData()
        {
            return BasedOnCHCommand.EncodeCommand(this.CallHearCmd, (string) null, null);
        }

        #endregion

        /// <summary>
        /// Fixed two-byte prefix placed at the start of every frame.
        /// </summary>
        private static readonly byte[] Scrambling = new byte[2]
            {
                210, 4
            };

        /// <summary>
        /// Four hex characters become two bytes, two characters per byte, so "12AB" gives 0x12,
        /// 0xAB. Null, empty or any other length throws ArgumentException.
        /// </summary>
        public static byte[] EncodePassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length != 4)
            {
                var error = "CallHear: invalid password, a 4 digits string is expected (password:" + password + ")";

                throw new ArgumentException(error);
            }

            var buffer = new List<byte>();

            for (var cnt = 0; cnt < password.Length; cnt += 2)
            {
                try
                {
                    // A non-hex pair causes a FormatException, which is rethrown as
                    // ArgumentException.
                    var val = byte.Parse(password.Substring(cnt, 2), NumberStyles.HexNumber);
                    buffer.Add(val);
                }
                catch (FormatException)
                {
                    var error = "CallHear: invalid password format (password:" + password + ")";
                    
                    throw new ArgumentException(error);
                }
            }
            
            return buffer.ToArray();
        }

        /// <summary>
        /// A null or empty password adds nothing, and null params add nothing, so "1234" with
        /// params {0,10} gives 210,4,cmd,0x12,0x34,0,10.
        /// </summary>
        public static byte[] EncodeCommand(byte cmd, string password, byte[] cmdParams)
        {
            // Copied so that the shared prefix array is never modified.
            var data = BasedOnCHCommand.Scrambling.ToArray();
            data = data.Concat(new byte[] {cmd}).ToArray();
            
            if (!string.IsNullOrEmpty(password))
            {
                data = data.Concat(EncodePassword(password)).ToArray();
            }

            if (cmdParams != null)
            {
                data = data.Concat(cmdParams).ToArray();
            }

            return data;
        }
    }
}
