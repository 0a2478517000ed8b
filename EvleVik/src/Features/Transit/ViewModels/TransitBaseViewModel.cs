using System;
using System.Text;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.Transit.Services;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Models;
using EvleVik.Services.Common;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Transit;
using SH.Shared.Transit.DriverConsole;
using Xamarin.Forms;

namespace EvleVik.Features.Transit.ViewModels
{
    /// <summary>
    /// Shared booking behaviour for transit screens, switched on only for beta testers.
    /// </summary>
    public class TransitBaseViewModel : ShBaseViewModel
    {
        protected readonly ITransitService _transitService;
        protected readonly IDriverConsoleService _driverConsoleService;
        BookingRequest _currBookingRequest;

        public virtual bool IsBusBookingAvailable => Account.Instance.IsBetaTester;
        #region Commands public-transport-booking
        readonly DelegateCommand _bookingCommand;
        public virtual DelegateCommand BookingCommand => _bookingCommand;
        #endregion

        public virtual BookingRequest CurrBookingRequest
        {
            get => _currBookingRequest;
            set
            {
                if (Equals(_currBookingRequest, value)) return;
                SetProperty(ref _currBookingRequest, value);
            }
        }

        public TransitBaseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(
            navigationService, dialogService)
        {
            _transitService = App.ContainerProvider.Resolve<ITransitService>();
            _driverConsoleService = App.ContainerProvider.Resolve<IDriverConsoleService>();
            
            // BookingCommand is null for non-beta users, so bindings and callers must tolerate a
            // missing command.
            _bookingCommand = IsBusBookingAvailable ? new DelegateCommand(ExecuteBookingCommand) : null;

            if (IsBusBookingAvailable)
            {
                // Seeds the current booking before subscribing, so later changes arrive through
                // the message below.
                CurrBookingRequest = _driverConsoleService.BookingRequest;
            
                // The subscription keeps this view model reachable from MessagingCenter until
                // Destroy unsubscribes it.
                MessagingCenter.Subscribe<object, BookingRequest>(this, XfMessages.TransitBookingRequestChanged,
                    (sender, bookingRequest) => BookingRequestChanged(bookingRequest));
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            // Must stay paired with the Subscribe in the constructor, or destroyed pages keep
            // receiving booking updates.
            MessagingCenter.Unsubscribe<object, BookingRequest>(this, XfMessages.TransitBookingRequestChanged);
        }

        protected virtual void BookingRequestChanged(BookingRequest bookingRequest)
        {
            CurrBookingRequest = bookingRequest;
        }

        
        /// <summary>
        /// One button serves both actions: with an active booking it offers cancellation, otherwise
        /// it explains how to book.
        /// </summary>
        protected virtual async void ExecuteBookingCommand()
        {
            var bookingRequest = _driverConsoleService?.BookingRequest;
            
            if(bookingRequest != null)
                await CancelBooking();

            else
            {
                var bld = new StringBuilder();
                bld.AppendLine("For booking a bus select and long press the appropriate item in the Next Arrivals page");
                await PageDialogService.DisplayAlertAsync(Translator.BetaAlertTitle, bld.ToString(), "Close");
            }
        }

        /// <summary>
        /// Reads the booking again rather than using CurrBookingRequest, so the prompt shows the
        /// service's current state.
        /// </summary>
        protected virtual async Task CancelBooking()
        {
            try
            {
                var bookingRequest = _driverConsoleService?.BookingRequest;

                if (bookingRequest != null)
                {
                    var bld = new StringBuilder();
                    bld.AppendLine(bookingRequest.StopName ?? "");
                    bld.AppendLine(bookingRequest.LineName + " - " + bookingRequest.Destination);

                    // Returns true only for the "[Cancel-Booking]" button; "Close" leaves the
                    // booking untouched.
                    if (await PageDialogService.DisplayAlertAsync(Translator.BetaAlertTitle, bld.ToString(),
                        "[Cancel-Booking]", "Close"))
                        await _driverConsoleService.CancelBooking();
                }
            }
            catch (Exception e)
            {
                // Errors from the dialog or the cancel call are routed here instead of escaping
                // the async flow.
                await HandleBookingError(e);
            }
        }

        protected async virtual Task HandleBookingError(Exception e)
        {
            // InvalidOperationException is treated as a lost connection and gets a modal alert;
            // every error still gets a toast after it.
            if (e is InvalidOperationException)
                await DisplayAlertAsync("Connection interrupted", "Please check your internet connection or hold a moment while we try to reconnect", "Close");
            
            ToastService.LongAlert(e.Message, false);
        }
    }
}
