/*
 * Books a bus, cancels the booking and reports getting off. Only BusBooking takes a
 * BookingRequest, which the service also exposes as a read-only property.
 */
using SH.Shared.Transit.DriverConsole;
using System.Threading.Tasks;

namespace EvleVik.Features.Transit.Services
{
    public interface IDriverConsoleService
    {
        Task BusBooking(BookingRequest bookingRequest);

        Task CancelBooking();

        Task GettingOffTheBus();

        BookingRequest BookingRequest { get; }
    }
}
