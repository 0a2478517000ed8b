using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Extensions;
using EvleVik.Helpers;
using EvleVik.Helpers.XfEssentials;
using EvleVik.ViewModels.BaseViewModels;
using EvleVik.Features.Transit.Services;
using SH.Shared.Transit.DriverConsole;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.ViewModels
{
    /// <summary>
    /// Driver-side console: receives stop bookings, cancellations, arrivals and get-off requests
    /// over a SignalR hub, and logs connection events newest-first in LogItems.
    /// </summary>
    public class DriverConsoleViewModel : ShBaseViewModel
    {
        private HubConnection _hubConnection;

        private int _getOffTheBus = 0;

        /// <summary>
        /// Holds both BookingRequest objects and plain strings (get-off notices), so every handler
        /// that scans it must type-test each entry.
        /// </summary>
        public virtual ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public virtual ObservableCollection<string> LogItems { get; } = new ObservableCollection<string>();

        public virtual int GetOffTheBus
        {
            get { return _getOffTheBus; }
            set
            {
                // SetProperty already skips equal values; this early return only makes that
                // explicit.
                if (_getOffTheBus == value)
                    return;
                SetProperty(ref _getOffTheBus, value);
            }
        }

        public virtual DelegateCommand BusBookingCommand { get; }
        public virtual DelegateCommand CancelBookingCommand { get; }
        public virtual DelegateCommand GettingOffTheBusCommand { get; }
        public virtual DelegateCommand ResetGettingOffTheBusCommand { get; }
        public virtual DelegateCommand<BookingRequest> BusArrivalMessageCommand { get; }

        public DriverConsoleViewModel(
            IDriverConsoleService driverConsoleService,
            INavigationService navigationService,
            IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
            Title = "Bus Driver Console";

            BusBookingCommand = new DelegateCommand(async () =>
            {
                try
                {
                    // Numeric keyboard only; the text is used as entered to build a test booking,
                    // e.g. "7" gives StopCode "StopCode_7".
                    var number = await DisplayPromptAsync("Bus Booking", "Enter random number:", "OK", "Cancel", null, -1, Keyboard.Numeric, "");
                    // Null means the prompt was cancelled, empty means nothing was typed; neither
                    // sends a booking.
                    if (!string.IsNullOrEmpty(number))
                    {
                        var bookingRequest = new BookingRequest
                        {
                            StopCode = "StopCode_" + number,
                            StopName = "StopName_" + number,
                            Destination = "Destination_" + number,
                            LineName = "LineName_" + number,
                            VehicleRef = "VehicleRef_" + number
                        };
                        await driverConsoleService.BusBooking(bookingRequest);
                    }
                }
                catch (Exception error)
                {
                    LogItems.Insert(0, "BusBooking: " + error.Message);
                }
            });
            CancelBookingCommand = new DelegateCommand(async () =>
            {
                // Nothing to cancel until the service holds a current booking.
                if (driverConsoleService.BookingRequest == null)
                    return;
                try
                {
                    var message = new StringBuilder();
                    message.AppendLine(driverConsoleService.BookingRequest.StopLongName);
                    message.AppendLine(driverConsoleService.BookingRequest.LineLongName);
                    var res = await DisplayAlertAsync(
                        "Cancel Your Booking",
                        message.ToString(),
                        "OK",
                        "Cancel");
                    // False means the driver chose "Cancel" in the dialog, so the booking is kept.
                    if (!res)
                        return;
                    await driverConsoleService.CancelBooking();
                }
                catch (Exception error)
                {
                    LogItems.Insert(0, "CancelBooking: " + error.Message);
                }
            });

            GettingOffTheBusCommand = new DelegateCommand(() => driverConsoleService.GettingOffTheBus());
            // Only resets the local counter; nothing is sent to the hub.
            ResetGettingOffTheBusCommand = new DelegateCommand(() => GetOffTheBus = 0);

            // Uses _hubConnection, which is only created in Initialize; before that the null call
            // lands in the catch and is logged.
            BusArrivalMessageCommand = new DelegateCommand<BookingRequest>(async item =>
            {
                try
                {
                    // Sends the stop code so every listener, this console included, marks bookings
                    // at that stop as Arrived.
                    await _hubConnection.InvokeAsync("BusArrival", item.StopCode);
                }
                catch (Exception error)
                {
                    LogItems.Insert(0, "BusArrival: " + error.Message);
                }
            });
        }

        // Call by Navigate
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Handlers must be registered before StartAsync so no message arrives without a
                // handler.
                _hubConnection = DriverConsoleService.HubConnectionFactory();

                // Closed passes a null error when the connection is stopped without a fault.
                _hubConnection.Closed += async (error) =>
                {
                    Crashes.TrackError(error);
                    Device.BeginInvokeOnMainThread(() => LogItems.Insert(0, $"Closed: {error?.Message}"));

                    // A zero delay still yields, so the restart runs as a continuation rather than
                    // inline within the Closed callback.
                    await Task.Delay(TimeSpan.Zero);
                    // Restarts once on close; if StartAsync throws here, nothing catches it inside
                    // this handler and no further retry is made.
                    await _hubConnection.StartAsync();
                    Device.BeginInvokeOnMainThread(() => LogItems.Insert(0, $"StartAsync({_hubConnection.State})"));
                };

                _hubConnection.Reconnecting += (error) =>
                {
                    Device.BeginInvokeOnMainThread(() => LogItems.Insert(0, $"Reconnecting({_hubConnection.State}): {error.Message}"));
                    return Task.CompletedTask;
                };

                _hubConnection.Reconnected += (connectionId) =>
                {
                    Device.BeginInvokeOnMainThread(() => LogItems.Insert(0, $"Reconnected({_hubConnection.State}): {connectionId}"));
                    return Task.CompletedTask;
                };

                // The hub calls these handlers off the main thread; the lists are the UI's.
                _hubConnection.On<BookingRequest>("BusBooking", bookingRequest => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        Items.Insert(0, bookingRequest);
                        VibrationHelper.TryVibrate();
                    }
                    catch (Exception error)
                    {
                        LogItems.Insert(0, error.Message);
                    }
                }));

                // Only a booking still Waiting becomes Canceled; Arrived or already Canceled
                // entries with the same Guid are left as they are.
                _hubConnection.On<Guid>("CancelBooking", requestGuid => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (var obj in Items)
                        {
                            if (obj is BookingRequest x)
                            {
                                if (x.RequestGuid.Equals(requestGuid) && x.State == BookingState.Waiting)
                                {
                                    x.State = BookingState.Canceled;
                                    VibrationHelper.TryVibrate();
                                }
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        LogItems.Insert(0, error.Message);
                    }
                }));

                // Marks every booking at that stop as Arrived, whatever its current state,
                // including Canceled ones.
                _hubConnection.On<string>("BusArrival", stopCode => Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        foreach (var obj in Items)
                        {
                            // Equals is called on the stored StopCode, so a booking with a null
                            // StopCode throws and ends the scan; the catch below logs it.
                            if (obj is BookingRequest x && x.StopCode.Equals(stopCode))
                                x.State = BookingState.Arrived;
                        }
                    }
                    catch (Exception error)
                    {
                        LogItems.Insert(0, error.Message);
                    }
                }));

                // The Guid payload is ignored; each message adds one to the counter, so duplicates
                // are counted twice.
                _hubConnection.On<Guid>("GettingOffTheBus", _ => Device.BeginInvokeOnMainThread(() =>
                {
                    GetOffTheBus += 1;
                    VibrationHelper.TryVibrate();
                    // A string entry, not a BookingRequest, so the "Remove all Arrived/Canceled"
                    // actions never remove it; only "Remove all Messages" does.
                    Items.Insert(0, "A passenger wants to get off");
                }));

                await _hubConnection.StartAsync();
                LogItems.Insert(0, $"StartAsync({_hubConnection.State})");
            }
            catch (Exception error)
            {
                LogItems.Insert(0, "Initialize: " + error.Message);
                // Start failures are shown as a toast as well as logged, since the console is
                // unusable without a connection.
                ToastService.LongAlert(error.Message);
            }
        }

        // More actions
        protected override async void OnExecuteToolsCommand()
        {
            var buttons = new List<IActionSheetButton>();
            var clearAll = ActionSheetButton.CreateButton("Remove all Messages", () => Items.Clear());
            buttons.Add(clearAll);
            // RemoveAll is an extension on the collection; the predicate keeps all non-booking
            // entries.
            var clearArrived = ActionSheetButton.CreateButton("Remove all Arrived", () => Items.RemoveAll(x => x is BookingRequest y && y.State == BookingState.Arrived));
            buttons.Add(clearArrived);
            var clearCanceled = ActionSheetButton.CreateButton("Remove all Canceled", () => Items.RemoveAll(x => x is BookingRequest y && y.State == BookingState.Canceled));
            buttons.Add(clearCanceled);
            var clearLog = ActionSheetButton.CreateButton("Clear Log", () => LogItems.Clear());
            buttons.Add(clearLog);
            var close = ActionSheetButton.CreateCancelButton("Close", () => { });
            buttons.Add(close);
            await DisplayActionSheetAsync(string.Empty, buttons.ToArray());
        }
    }
}
