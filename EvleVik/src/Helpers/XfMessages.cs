namespace EvleVik.Helpers
{
    /// <summary>
    /// Message names for MessagingCenter. Each value equals its member name, so a sender and a
    /// subscriber that use the same member always match.
    /// </summary>
    public static class XfMessages
	{
	    public const string AppSleep = nameof(AppSleep);
	    public const string AppResume = nameof(AppResume);
	    public const string AppMessage = nameof(AppMessage);
	    public const string AppCultureChanged = nameof(AppCultureChanged);
		public const string HttpRequestHeadersChanged = nameof(HttpRequestHeadersChanged);
        public const string BleScannerStarted = nameof(BleScannerStarted);
        public const string BleScannerStopped = nameof(BleScannerStopped);
        public const string BleDeviceBecomesObsolete = nameof(BleDeviceBecomesObsolete);
        public const string BleDeviceRssiUpdated = nameof(BleDeviceRssiUpdated);
        /// <summary>
        /// Sent by GeoLocatorHelper whenever a simulated position is set or cleared.
        /// </summary>
        public static string TrafficLightCommandSent { get; } = nameof(TrafficLightCommandSent);
        public static string TechnicianDevicePropertiesChanged { get; } = nameof(TechnicianDevicePropertiesChanged);
        public static string FakeGpsChanged { get; } = nameof(FakeGpsChanged);
        public static string TransitBookingRequestChanged { get; } = nameof(TransitBookingRequestChanged);
    }
}
