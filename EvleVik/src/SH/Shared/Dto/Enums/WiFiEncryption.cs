/*
 * Wi-Fi encryption modes with display descriptions. Wpa covers both WPA and WPA2 under one value.
 */
using System.ComponentModel;

namespace SH.Shared.Dto.Enums
{
    public enum WiFiEncryption
    {
        [Description("no encryption")]
        NoEncryption,

        [Description("WEP")]
        Wep,

        [Description("WPA/WPA2")]
        Wpa
    }
}
