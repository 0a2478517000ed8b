namespace EvleVik.Helpers
{
    /// <summary>
    /// Fixed English texts for features this build does not offer.
    /// </summary>
    public static class Messages
    {
        public const string FeatureNotSupported = "This feature is not supported yet.";
        public const string PasswordFeatureIsNotSupportedMsg = "This device does not support passwords.";
    }
}
