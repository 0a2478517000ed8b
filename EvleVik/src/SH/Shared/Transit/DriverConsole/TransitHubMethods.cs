/*
 * Method-name strings kept as constants, each equal to its constant's name. Using the constants
 * instead of literals keeps the spelling the same wherever they are used.
 */
namespace SH.Shared.Transit.DriverConsole
{
    public static class TransitHubMethods
    {
        public const string BusBooking = "BusBooking";

        public const string BusArrival = "BusArrival";

        public const string CancelBooking = "CancelBooking";

        public const string GettingOffTheBus = "GettingOffTheBus";
    }
}
