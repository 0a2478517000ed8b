/*
 * Keeps service keys as compile-time constants: an App Center secret in platform sections, a maps
 * key, and a private key that only this class can reach.
 */
namespace EvleVik.Resources
{
    internal static class Secrets
    {
        /// <summary>
        /// The value holds one name=value entry per platform, each ending in a semicolon.
        /// </summary>
        public const string AppCenterSecret = "android=<app-center-android-secret>;ios=<app-center-ios-secret>;";

        public const string GoogleMapsApiKey = "<google-maps-api-key>";

        private const string PelvoNoGoogleApiKey = "<google-api-key>";
    }
}
