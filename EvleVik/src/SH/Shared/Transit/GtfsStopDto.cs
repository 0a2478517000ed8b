using Newtonsoft.Json;
using EvleVik.Helpers;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace SH.Shared.Transit
{
/// <summary>
/// GTFS stop with flags for each transport mode; the derived properties turn these into a spoken ID
/// and an icon.
/// </summary>
public class GtfsStopDto
{
public virtual event PropertyChangedEventHandler PropertyChanged;

public virtual string StopId
{
get => _stopId;
set => _stopId = value;
}

public virtual string StopCode
{
get => _stopCode;
set => _stopCode = value;
}

public virtual string StopName
{
get => _stopName;
set => _stopName = value;
}

public virtual string ParentStation
{
get => _parentStation;
set => _parentStation = value;
}

public virtual string City
{
get => _city;
set => _city = value;
}

public virtual bool TrainStation
{
get => _trainStation;
set => _trainStation = value;
}

public virtual double Latitude
{
get => _latitude;
set => _latitude = value;
}

public virtual double Longitude
{
get => _longitude;
set => _longitude = value;
}

public virtual string AgenciesToString
{
get => _agenciesToString;
set => _agenciesToString = value;
}

public virtual bool IsTram
{
get => _isTram;
set => _isTram = value;
}

public virtual bool IsMetro
{
get => _isMetro;
set => _isMetro = value;
}

public virtual bool IsRail
{
get => _isRail;
set => _isRail = value;
}

public virtual bool IsBus
{
get => _isBus;
set => _isBus = value;
}

public virtual bool IsFerry
{
get => _isFerry;
set => _isFerry = value;
}

/// <summary>
/// Agency text wins when present; otherwise the localized stop-code label is put before the code,
/// and with neither the result is empty.
/// </summary>
public virtual string StationId
{
get
{
if (string.IsNullOrEmpty(AgenciesToString))
{
if (string.IsNullOrEmpty(StopCode)) return string.Empty;
return string.Join(" ", new[] { MyStrings.StopCode, StopCode });
}
return AgenciesToString;
}
}

/// <summary>
/// The first flag that matches decides, so TrainStation outranks the mode flags; when no flag is
/// set the bus icon is used.
/// </summary>
public virtual string FontAwesomeIcon
{
get
{
if (TrainStation) return FontAwesome.FATrain;
if (this.IsTram) return FontAwesome.FATrainTram;
if (this.IsMetro) return FontAwesome.FATrainSubway;
if (this.IsRail) return FontAwesome.FATrainTrack;
if (this.IsBus) return FontAwesome.FABus;
if (this.IsFerry) return FontAwesome.FAFerry;
return FontAwesome.FABus;
}
}
private string _stopId;
private string _stopCode;
private string _stopName;
private string _parentStation;
private string _city;
private bool _trainStation;
private double _latitude;
private double _longitude;
private string _agenciesToString;
private bool _isTram;
private bool _isMetro;
private bool _isRail;
private bool _isBus;
private bool _isFerry;

/// <summary>
/// Read once when the class is first used, so a later change of app culture does not update this
/// label.
/// </summary>
private static class MyStrings
{
public static readonly string StopCode = EvleVik.Resources.AppResources.Transit_StopCode;
}
}
}
