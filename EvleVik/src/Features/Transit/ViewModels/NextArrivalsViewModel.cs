#region using
using Humanizer;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using EvleVik.Features.Transit.Models;
using EvleVik.Helpers;
using EvleVik.Helpers.Multilingual;
using EvleVik.Helpers.Net;
using EvleVik.Helpers.NuGet;
using EvleVik.Resources;
using EvleVik.Services.Common;
using EvleVik.ViewModels.BaseViewModels;
using SH.Shared.Dto;
using SH.Shared.Transit;
using SH.Shared.Transit.DriverConsole;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
#endregion

namespace EvleVik.Features.Transit.ViewModels
{
  public class NextArrivalsViewModel : TransitBaseViewModel, IIAutoInitialize
  {
    #region Private Fields
    private enum Initiator
    {
      ViewModelInitialize,
      Timer,
      User
    }

    private readonly IHttpLogger _httpLogger;
    private DeviceTimer _deviceTimer;
    private List<NextArrivalDto> _items;    
    private bool _isFixedTimetables;

    #endregion Private Fields

    #region Public Fields

    public static class MyStrings
    {
      public static string Title => AppResources.NextArrivals_Title;
      public static string Searching => AppResources.NextArrivals_Searching;
      public static string Summary => AppResources.NextArrivals_Summary;
      public static string Back => AppResources.Transit_BackToTransitPage;
    }

    #endregion Public Fields

    #region Public AutoInitProperty

    /// <summary>
    /// Setting the stop also raises IsFavorite and FavoritesHelpText, because both are derived from
    /// its StopCode.
    /// </summary>
    public virtual GtfsStopDto GtfsStopParameter
    {
      get => _gtfsStopParameter;
      set
      {
        if (Equals(_gtfsStopParameter, value))
        {
          return;
        }

        _gtfsStopParameter = value;
        OnPropertyChanged(nameof(IsFavorite));
        OnPropertyChanged(nameof(FavoritesHelpText));
        OnPropertyChanged(nameof(GtfsStopParameter));
      }
    }
    GtfsStopDto _gtfsStopParameter = new GtfsStopDto();


    public virtual string StopCodeParameter
    {
      get => _stopCodeParameter;
      set
      {
        if (string.Equals(_stopCodeParameter, value, StringComparison.Ordinal))
        {
          return;
        }

        _stopCodeParameter = value;
        OnPropertyChanged(nameof(StopCodeParameter));
      }
    }
    string _stopCodeParameter;

    public virtual ServiceReq ServiceReqParameter
    {
      get => _serviceReqParameter;
      set
      {
        if (Equals(_serviceReqParameter, value))
        {
          return;
        }

        _serviceReqParameter = value;
        OnPropertyChanged(nameof(ServiceReqParameter));
      }
    }
    ServiceReq _serviceReqParameter;

    #endregion Public AutoInitProperty

    #region Public Properties

    public virtual List<NextArrivalDto> Items
    {
      get => _items;
      set
      {
        if (_items == value)
        {
          return;
        }

        _items = value;
        OnPropertyChanged(nameof(Items));
      }
    }

    public virtual bool IsFixedTimetables
    {
      get => _isFixedTimetables;
      set 
      {
        if (_isFixedTimetables == value)
        {
          return;
        }

        // The equality check above means SetProperty only runs for a real change.
        SetProperty(ref _isFixedTimetables, value);
      }
    }

    /// <summary>
    /// A stop with a null or blank code is never a favourite.
    /// </summary>
    public virtual bool IsFavorite => GtfsStopParameter != null
      && !string.IsNullOrWhiteSpace(GtfsStopParameter.StopCode)
      && Settings.TransitFavorites != null
      && Settings.TransitFavorites.Contains(GtfsStopParameter.StopCode);

    public virtual string FavoritesHelpText
    {
      get
      {
        if (!IsFavorite)
        {
          return AppResources.TransitFavorites_Add;
        }
        return AppResources.TransitFavorites_Remove;
      }
    }

    public virtual DelegateCommand RefreshCommand { get; }

    public virtual DelegateCommand UpdateFavoritesCommand { get; }

    public virtual DelegateCommand OpenMapCommand { get; }

    public virtual DelegateCommand<NextArrivalDto> BusBookingCommand { get; }

    #endregion Public Properties

    #region Constructor

    public NextArrivalsViewModel(
      IHttpLogger httpLogger,
      INavigationService navigationService,
      IPageDialogService dialogService) : base(navigationService, dialogService)
    {
      _items = new List<NextArrivalDto>();

      _httpLogger = httpLogger;
      Title = MyStrings.Title;

      RefreshCommand = new DelegateCommand(async () => await RefreshAsync(Initiator.User))
        .ObservesCanExecute(() => IsNotBusy);
      UpdateFavoritesCommand = new DelegateCommand(ExecuteUpdateFavoritesCommand);
      OpenMapCommand = new DelegateCommand(() => OpenMap(GtfsStopParameter.StopName, new Location(GtfsStopParameter.Latitude, GtfsStopParameter.Longitude), true));
      // The command is null when booking is unavailable. Bindings then get no command at all,
      // rather than a disabled one.
      BusBookingCommand = IsBusBookingAvailable ? new DelegateCommand<NextArrivalDto>(ExecuteBusBookingCommand) : null;
    }

    #endregion Constructor

    #region Lifecycle

    public override void AutoInitialize(INavigationParameters parameters)
    {
      base.AutoInitialize(parameters);

      AutoInitialize<GtfsStopDto>(parameters, nameof(GtfsStopParameter));
      AutoInitialize<string>(parameters, nameof(StopCodeParameter));
      AutoInitialize<ServiceReq>(parameters, nameof(ServiceReqParameter));
    }

    /// <summary>
    /// Initialize is async void, so exceptions are caught here. An escaping exception could not be
    /// observed by the caller.
    /// </summary>
    public override async void Initialize(INavigationParameters parameters)
    {
      base.Initialize(parameters);
      try
      {
        await RefreshAsync(Initiator.ViewModelInitialize);
      }
      catch (Exception ex)
      {
        ToastService.LongAlert(ex.ToString(), false);
      }
    }

    /// <summary>
    /// The timer is stopped on leaving the page so it stops refreshing while the page is not shown.
    /// </summary>
    public override void OnNavigatedFrom(INavigationParameters parameters)
    {
      // The null-conditional operator handles the case where no refresh has yet created a timer.
      _deviceTimer?.Stop();
      base.OnNavigatedFrom(parameters);
    }

    #endregion Lifecycle

    #region Public Overrides

    /// <summary>
    /// The toolbar tool action is routed to the favourites toggle.
    /// </summary>
    protected override void OnExecuteToolsCommand() => UpdateFavoritesCommand.Execute();

    #endregion Public Overrides

    #region Private Methods
    /// <summary>
    /// The favourites list is edited on a copy and written back only when it changed. A null
    /// setting counts as an empty list. Adding requires a non-blank stop code, which prevents an
    /// empty entry from being stored.
    /// </summary>
    private async void ExecuteUpdateFavoritesCommand()
    {
      var updated = false;
      var newFavorites = Settings.TransitFavorites == null
        ? new List<string>()
        : new List<string>(Settings.TransitFavorites);
      if (await PageDialogService.DisplayAlertAsync(FavoritesHelpText, string.Empty, "OK", "Cancel"))
      {
        // IsFavorite is read after the dialog closes, so the action matches the current state, not
        // the help text shown when the dialog opened.
        if (IsFavorite)
        {
          newFavorites.Remove(GtfsStopParameter.StopCode);
          updated = true;
        }
        else if (GtfsStopParameter != null
          && !string.IsNullOrWhiteSpace(GtfsStopParameter.StopCode))
        {
          newFavorites.Add(GtfsStopParameter.StopCode);
          updated = true;
        }

        if (updated)
        {
          Settings.TransitFavorites = newFavorites;
          Settings.SetToPreferences();
          RaisePropertyChanged(nameof(IsFavorite));
          RaisePropertyChanged(nameof(FavoritesHelpText));
          ToastService.ShortAlert(AppResources.TransitFavorites_Updated);
        }
      }
    }

    private async void ExecuteBusBookingCommand(NextArrivalDto nextArrival)
    {
      if (nextArrival == null)
      {
        return;
      }

      // Canceling an exisiting booking takes precedence over making a new booking
      if (nextArrival.IsBooked)
      {
        await CancelBooking();
        return;
      }

      try
      {
        var req = new BookingRequest
        {
          StopCode = nextArrival.Stop.StopCode,
          StopName = nextArrival.Stop.StopName,
          Destination = nextArrival.Destination,
          LineName = nextArrival.LineName,
          VehicleRef = nextArrival.VehicleRef
        };

        var sb = new StringBuilder();
        sb.AppendLine(req.StopLongName);
        sb.AppendLine(req.LineLongName);

        if (await PageDialogService.DisplayAlertAsync(Translator.BetaAlertTitle,
          sb.ToString(), "[Booking]", "Close"))
        {
          await _driverConsoleService.BusBooking(req);
        }
      }
      catch (Exception exception)
      {
        await HandleBookingError(exception);
      }
      
    }

    /// <summary>
    /// Every listed arrival is notified so its booked state follows the current booking request.
    /// </summary>
    protected override void BookingRequestChanged(BookingRequest bookingRequest)
    {
      base.BookingRequestChanged(bookingRequest);

      foreach (var item in Items)
      {
        // Trigger Items to update their booking status
        item.BookingRequestChanged(bookingRequest);
      }
    }

    private async Task RefreshAsync(Initiator initiator)
    {
      Exception exception = null;
      try
      {
        IsBusy = true;
        // Any running timer is stopped and dropped before a fetch so it cannot start a second
        // refresh while this one runs.
        _deviceTimer?.Stop();
        _deviceTimer = null;

        ToastService.ShortAlert(MyStrings.Searching);

        FACancellationTokenSource = new CancellationTokenSource();
        using (var token = FACancellationTokenSource)
        {
          NextArrivalsResult result;
          // A non-empty stop code takes precedence over the GTFS stop parameter when both are
          // supplied.
          bool isStopCode = !string.IsNullOrEmpty(StopCodeParameter);
          if (isStopCode)
          {
            result = await _transitService.GetNextArrivalsAsync(StopCodeParameter, FACancellationTokenSource.Token);
          }
          else
          {
            result = await _transitService.GetNextArrivalsAsync(GtfsStopParameter, FACancellationTokenSource.Token);
          }

          // A failed request (null) shows no arrivals for the stop.
          result ??= new NextArrivalsResult { NextArrivals = new List<NextArrivalDto>(), Stop = GtfsStopParameter };
          Items = result.NextArrivals;
          IsFixedTimetables = result.IsFixedTimetables;
          // The stop is replaced by an empty GtfsStopDto when the result has none. This keeps
          // IsFavorite, OpenMapCommand and the log line below from reading a null stop. The setter
          // also raises IsFavorite and FavoritesHelpText.
          GtfsStopParameter = result.Stop ?? new GtfsStopDto();

          // Only a stop-code lookup that returns no stop gets the no-match alert. A lookup by GTFS
          // stop always ends with the count toast, even when the list is empty.
          if (isStopCode && result.Stop == null)
          {
            var sb = new StringBuilder();
            sb.AppendLine("Your search - " + StopCodeParameter + " - did not match any stations.");
            sb.AppendLine("Double check your station ID for any typos.");
            await DisplayAlertAsync("No results found", sb.ToString(), "Close");
          }
          else
          {
            ToastService.ShortAlert($"{Items.Count} {MyStrings.Summary}");
          }
        }
      }
      catch (NotImplementedException notImplementedException)
      {
        // Real-time data not yet available
        exception = notImplementedException;
        await _transitService.DisplayFeatureNotAvailableAlertAsync(this);
        NavigationCommand.Execute();
      }
      catch (Exception ex)
      {
        exception = ex;
        HandleLongTaskException(ex, false);
      }
      finally
      {
        // IsBusy is cleared on the main thread because it feeds RefreshCommand's CanExecute
        // through ObservesCanExecute. It is cleared after every outcome, so the refresh button is
        // usable again even after a failure.
        Device.BeginInvokeOnMainThread(() =>
        {
          IsBusy = false;
        });

        // Only the first load is logged, and only when the page was opened with a service request.
        // Timer and user refreshes are never logged. Result is 1 on success and 0 when any
        // exception was caught, with the exception message taking the place of the stop name.
        if (initiator == Initiator.ViewModelInitialize && ServiceReqParameter != null)
        {
          var eventData = exception == null
          ? "[" + GtfsStopParameter.StopCode + "] " + GtfsStopParameter.StopName
          : "[" + GtfsStopParameter.StopCode + "] " + exception.Message;

          _httpLogger.Log(new ServiceLogDto
          {
            ServiceReqId = ServiceReqParameter.Id,
            ServiceReqGuid = ServiceReqParameter.Guid,
            EventId = "NextArrivals",
            EventData = eventData,
            EventTimeSpan = ServiceLogDto.FormattedElapsedTime(ServiceReqParameter.DateTime),
            Result = exception == null ? 1 : 0
          });
        }
      }
    }
    #endregion Private Methods
  }
}
