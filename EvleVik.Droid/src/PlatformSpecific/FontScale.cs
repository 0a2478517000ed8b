/*
 * Reports the user's system font scale multiplier from the current system configuration.
 */
using EvleVik.Helpers;
using Context = Android.Content.Res.Resources;

namespace EvleVik.Droid.PlatformSpecific
{
    public class FontScale : IFontScale
    {
        public double Value =>
            Context.System.Configuration.FontScale;

    }
}
