using System;

namespace EvleVik.BLE.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Expands a 16 bit Bluetooth UUID into a 128 bit UUID based on the Bluetooth base UUID.
        /// </summary>
        /// <param name="a16BitValue">16 bit value of an enabled Bluetooth Service</param>
        public static Guid Convert16BitUuidTo128Uuid(ushort a16BitValue) =>
            new Guid($"{{0000{a16BitValue:X4}-0000-1000-8000-00805F9B34FB}}");

        /// <summary>
        /// Expands a 32 bit Bluetooth UUID into a 128 bit UUID based on the Bluetooth base UUID.
        /// </summary>
        /// <param name="a32BitValue">32 bit value of an enabled Bluetooth Service</param>
        public static Guid Convert32BitUuidTo128Uuid(uint a32BitValue) =>
            new Guid($"{{{a32BitValue:X8}-0000-1000-8000-00805F9B34FB}}");

        /// <summary>
        /// Base UUID that the 16 and 32 bit converters above splice their value into.
        /// </summary>
        public static Guid Bluetooth_Base_UUID { get; } =
            new Guid("{00000000-0000-1000-8000-00805F9B34FB}");

        /// <summary>
        /// Treats the GUID as a MAC address holder only when its first ten bytes are zero; then the
        /// last six bytes become "aa:bb:cc:dd:ee:ff" in lowercase hex. Otherwise the full GUID
        /// string is returned.
        /// </summary>
        public static string UuidToMacAddress(Guid guid)
        {
            // ToByteArray uses .NET byte order, where the first three groups are little-endian;
            // only the last six bytes are in textual order.
            var bytes = guid.ToByteArray();
            var allEmpty = true;



            var macAddress = string.Empty;
            for (var i = 0; i < bytes.Length; i++)
            {
                if (i < 10)
                {
                    // Once any of the first ten bytes is non-zero the MAC string is still built
                    // but then discarded.
                    allEmpty = allEmpty && bytes[i] == 0;
                }
                else
                {
                    var macAddressComponent = $"{bytes[i]:x2}";
                    var appendseparator = string.IsNullOrEmpty(macAddress) ? "" : ":";
                    macAddress += $"{appendseparator}{macAddressComponent}";
                }
            }

            return allEmpty ? macAddress : guid.ToString();
        }







        /// <summary>
        /// Name prefixes used to recognise device kinds by their advertised name.
        /// </summary>
        public const string CallHear_NamePrefix         = "CH";
        public const string TrafficLight_NamePrefix     = "T";

        public const byte   CallHear_SignalLength       = 10;
        public const byte   TrafficLight_SignalLengthShort = 1;
        public const byte   TrafficLight_SignalLengthLong  = 3;



        /// <summary>
        /// Expected number of password characters, excluding the auto-connect flag digit stored
        /// after it.
        /// </summary>
        public const int    PasswordLen                 = 4;
    }
}
