/*
 * Booking stages. None is 0 and therefore the default.
 */
namespace SH.Shared.Transit.DriverConsole
{
    public enum BookingState
    {
        None,

        Waiting,

        Arrived,

        Canceled
    }
}
