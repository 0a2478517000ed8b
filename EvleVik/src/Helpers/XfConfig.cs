namespace EvleVik.Helpers
{
    using System;

    /// <summary>
    /// Class that has util-like configurations
    /// </summary>
    public static class XfConfig
    {
        /// <summary>
        /// Used to join parts of an accessibility text so each part sits on its own line.
        /// </summary>
        public static string AccessibilitySeparator => Environment.NewLine;

        public static bool UseTabbedPage => true;
    }
}
