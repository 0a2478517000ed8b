/*
 * Kinds of app a link can open. WiFi carries a Description that gives its hyphenated display text.
 */
using System.ComponentModel;

namespace SH.Shared.Dto.Enums
{
    public enum AppLauncher
    {
        None,

        Dialer,

        Browser,

        Map,

        [Description("Wi-Fi")]
        WiFi
    }
}
