using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using EvleVik.Helpers;
using EvleVik.Helpers.Net;
using EvleVik.Helpers.XfEssentials;
using SH.Shared.Transit.DriverConsole;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.Services
{
    /// <summary>
    /// Keeps one rider's booking in sync with the transit hub; _connectionGuid identifies this
    /// service instance for its whole lifetime, across reconnects.
    /// </summary>
    public class DriverConsoleService : IDriverConsoleService
    {
        private HubConnection? _hubConnection;
        private readonly Guid _connectionGuid = Guid.NewGuid();

        private BookingRequest? _bookingRequest;

        public virtual BookingRequest? BookingRequest
        {
            get => _bookingRequest;
            private set => _bookingRequest = value;
        }

        public static HubConnection HubConnectionFactory()
        {
            var signalRUrl = $"{HttpService.BaseUrl}/transit-hub";

            var hubConnection = new HubConnectionBuilder().WithUrl(signalRUrl).WithAutomaticReconnect()
                .Build();
            return hubConnection;
        }

        private async Task<HubConnection> StartHubConnectionAsync()
        {
            if (_hubConnection == null)
            {
                var hubConnection = HubConnectionFactory();
                // After a close, the automatic reconnect has given up, so this restarts the same
                // connection; handlers registered below stay attached.
                hubConnection.Closed += async (error) =>
                {
                    Crashes.TrackError(error);
                    await Task.Delay(TimeSpan.Zero);
                    try
                    {
                        await hubConnection.StartAsync();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        // The next call builds a new connection instead of reusing this closed one.
                        if (ReferenceEquals(_hubConnection, hubConnection))
                        {
                            _hubConnection = null;
                        }
                    }
                };

                hubConnection.On<BookingRequest>("BusBooking", BusBookingHandler);
                hubConnection.On<Guid>("CancelBooking", CancelBookingHandler);
                hubConnection.On<string>("BusArrival", BusArrivalHandler);
                hubConnection.On<Guid>("GettingOffTheBus", GettingOffTheBusHandler);

                // The field is set only after a successful start, so a failed start leaves it null
                // and the next call builds a new connection.
                await hubConnection.StartAsync();

                _hubConnection = hubConnection;
            }

            return _hubConnection;
        }


        private void BusBookingHandler(BookingRequest bookingRequest)
        {
            // Replies carry the requesting instance's guid, so bookings made by other riders are
            // ignored.
            if (bookingRequest.RequestGuid.Equals(_connectionGuid))
            {
                BookingRequest = bookingRequest;
                MessagingCenter.Send<object, BookingRequest>(this, XfMessages.TransitBookingRequestChanged, BookingRequest);
                ShowNotification("Your booking has been successfully updated");
            }
        }

        private void CancelBookingHandler(Guid requestGuid)
        {
            if (requestGuid.Equals(BookingRequest?.RequestGuid))
            {
                BookingRequest = null;
                // Sends null so listeners clear the booking; the same message is used for updates
                // and removals.
                MessagingCenter.Send<object, BookingRequest>(this, XfMessages.TransitBookingRequestChanged, BookingRequest);
                ShowNotification("Your booking has been canceled");
            }
        }

        private void BusArrivalHandler(string stopCode)
        {
            // Clears the booking only when the arrival is for the booked stop; string.Equals with
            // a null argument is false, so nothing matches without a booking.
            if (stopCode.Equals(BookingRequest?.StopCode))
            {
                BookingRequest = null;
                MessagingCenter.Send<object, BookingRequest>(this, XfMessages.TransitBookingRequestChanged, BookingRequest);
                ShowNotification("Bus Arrived");
            }
        }

        private void GettingOffTheBusHandler(Guid connectionGuid)
        {
            if (connectionGuid.Equals(_connectionGuid))
            {
                ShowNotification("Your request to get off the bus has been received.");
            }
        }


        public virtual async Task BusBooking(BookingRequest bookingRequest)
        {
            // At most one booking per rider: any existing booking is cancelled before the new one
            // is sent.
            await CancelBooking();
            var hubConnection = await StartHubConnectionAsync();
            // Stamping the instance guid is what lets BusBookingHandler recognise the reply.
            bookingRequest.RequestGuid = _connectionGuid;
            await hubConnection.InvokeAsync("BusBooking", bookingRequest);
        }

        public virtual async Task CancelBooking()
        {
            // Without a local booking, no hub call is made and no connection is started.
            if (BookingRequest != null)
            {
                var hubConnection = await StartHubConnectionAsync();

                await hubConnection.InvokeAsync("CancelBooking", BookingRequest.RequestGuid);
            }
        }

        public virtual async Task GettingOffTheBus()
        {
            var hubConnection = await StartHubConnectionAsync();

            await hubConnection.InvokeAsync("GettingOffTheBus", _connectionGuid);
        }

        private static void ShowNotification(string message)
        {
            VibrationHelper.TryVibrate();
            ToastService.LongAlert(message, false);
        }
    }
}
