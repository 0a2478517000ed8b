using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EvleVik.Features.Transit.Services;
using EvleVik.Helpers;
using SH.Shared.Transit.DriverConsole;
using Newtonsoft.Json;
using Prism.Ioc;
using System.Text.Json.Serialization;

namespace SH.Shared.Transit
{
/// <summary>
/// One upcoming arrival at a stop; setters also raise change events for the derived text that
/// depends on them, so bound labels refresh with them.
/// </summary>
public class NextArrivalDto : INotifyPropertyChanged
{
public virtual event PropertyChangedEventHandler PropertyChanged;
private string _lineName;

public virtual string LineName
{
get => _lineName;
set
{
if (string.Equals(_lineName, value, StringComparison.Ordinal)) return;
_lineName = value;
OnPropertyChanged(nameof(AccessibilityName));
OnPropertyChanged(nameof(LineName));
}
}

private string _destination;

public virtual string Destination
{
get => _destination;
set
{
if (string.Equals(_destination, value, StringComparison.Ordinal)) return;
_destination = value;
OnPropertyChanged(nameof(AccessibilityName));
OnPropertyChanged(nameof(Destination));
}
}

private string _arrivalPlatformName;

public virtual string ArrivalPlatformName
{
get => _arrivalPlatformName;
set
{
if (string.Equals(_arrivalPlatformName, value, StringComparison.Ordinal)) return;
_arrivalPlatformName = value;
OnPropertyChanged(nameof(ArrivalPlatform));
OnPropertyChanged(nameof(AccessibilityName));
OnPropertyChanged(nameof(ArrivalPlatformName));
}
}
private DateTime _expectedArrivalTime;

public virtual DateTime ExpectedArrivalTime
{
get => _expectedArrivalTime;
set
{
if (DateTime.Equals(_expectedArrivalTime, value)) return;
// Kept as local time, which the minutes text and the converters compare with DateTime.Now.
_expectedArrivalTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
// The minutes text depends on the current clock as well, so it changes only when this property is
// set or a view reads it again.
OnPropertyChanged(nameof(HumanizedExpectedArrivalTime));
OnPropertyChanged(nameof(AccessibilityName));
OnPropertyChanged(nameof(ExpectedArrivalTime));
}
}
private bool _isFixedTimetables;

public virtual bool IsFixedTimetables
{
get => _isFixedTimetables;
set
{
if (_isFixedTimetables == value) return;
_isFixedTimetables = value;
OnPropertyChanged(nameof(IsFixedTimetables));
}
}

private string _vehicleRef;

public virtual string VehicleRef
{
get => _vehicleRef;
set
{
if (string.Equals(_vehicleRef, value, StringComparison.Ordinal)) return;
_vehicleRef = value;
OnPropertyChanged(nameof(IsBooked));
OnPropertyChanged(nameof(VehicleRef));
}
}

/// <summary>
/// Left out of both JSON serializers, so a deserialized arrival has no Stop until one is assigned.
/// </summary>
[Newtonsoft.Json.JsonIgnore]
[System.Text.Json.Serialization.JsonIgnore]
public virtual GtfsStopDto Stop
{
get => _stop;
set
{
if (Equals(_stop, value)) return;
_stop = value;
OnPropertyChanged(nameof(IsBooked));
OnPropertyChanged(nameof(Stop));
}
}

public virtual string HumanizedExpectedArrivalTime
{
get
{
// Convert.ToInt32 rounds to the nearest whole number, with halves going to the even number; e.g.
// 2.5 minutes gives 2 and 0.4 gives 0. Past times give negative minutes.
int minutes = Convert.ToInt32(ExpectedArrivalTime.Subtract(DateTime.Now).TotalMinutes);
// Zero minutes is read out as the "now" text rather than "0 minutes".
if (minutes != default)
{
return $"{minutes} {EvleVik.Helpers.Multilingual.Translator.Minutes}";
}
return EvleVik.Helpers.Multilingual.Translator.Now;
}
}

public virtual string ArrivalPlatform
{
get
{
if (!string.IsNullOrWhiteSpace(ArrivalPlatformName)) return string.Join(" ", new[] { MyStrings.Platform, ArrivalPlatformName });
return string.Empty;
}
}
public virtual string AccessibilityName => string.Join(EvleVik.Helpers.XfConfig.AccessibilitySeparator, new string[] { LineName, Destination, ArrivalPlatform, HumanizedExpectedArrivalTime });

/// <summary>
/// Booked when the current booking names this stop's code and this vehicle; both Stop and
/// VehicleRef feed in, so their setters raise this property.
/// </summary>
public virtual bool IsBooked => _driverConsoleService.BookingRequest is object
&&
Stop is object
&&
_driverConsoleService.BookingRequest.StopCode == Stop.StopCode
&&
_driverConsoleService.BookingRequest.VehicleRef == VehicleRef;

/// <summary>
/// Resolved from the container when the type first loads, so the container has to be ready before
/// any NextArrivalDto is used.
/// </summary>
private readonly static IDriverConsoleService _driverConsoleService = EvleVik.App.ContainerProvider.Resolve<IDriverConsoleService>();
private GtfsStopDto _stop;

/// <summary>
/// The argument is not read; this only tells bindings to re-check IsBooked against the service.
/// </summary>
public virtual void BookingRequestChanged(BookingRequest bookingRequest)
{
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBooked)));
}

protected void OnPropertyChanged(string propertyName)
{
PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

private static class MyStrings
{
public static readonly string Platform = EvleVik.Resources.AppResources.NextArrivalsPage_Platform;
}
}
}
