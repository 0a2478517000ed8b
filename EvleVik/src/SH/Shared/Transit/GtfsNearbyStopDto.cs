using EvleVik.Converters;
using EvleVik.Extensions;
using SH.Shared.Dto;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SH.Shared.Transit
{
/// <summary>
/// Pairs a stop with its distance and bearing from the rider, producing a single label for screen
/// readers.
/// </summary>
public class GtfsNearbyStopDto
{
public virtual event PropertyChangedEventHandler PropertyChanged;
private GtfsStopDto _stop;

public virtual GtfsStopDto Stop
{
get => _stop;
set => _stop = value;
}
private NearbyLocationDto _nearbyLocation;

public virtual NearbyLocationDto NearbyLocation
{
get => _nearbyLocation;
set => _nearbyLocation = value;
}

public virtual string Direction
{
get
{
// Without a location the label has no distance part, so an empty string is used.
if (NearbyLocation == null) return string.Empty;
return $"{EvleVik.Converters.ToMetricConverter.Convert((double)NearbyLocation.Distance)} - {EvleVik.Converters.DegreesToCompassPointConverter.DegreesToCompassPoint(NearbyLocation.Azimuth, 16)}";
}
}
/// <summary>
/// Stop is dereferenced here without a null check, so reading this when Stop is null throws.
/// </summary>
public virtual VehicleType VehicleType => Stop.TrainStation ? VehicleType.Train : VehicleType.Bus;

/// <summary>
/// Parts are joined with the configured separator; a null part leaves an empty slot rather than
/// being dropped, so adjacent separators can appear.
/// </summary>
public virtual string AccessibilityName =>
Stop == null ? string.Empty :
(
string.Join(EvleVik.Helpers.XfConfig.AccessibilitySeparator,
new string[]
{
(VehicleType == VehicleType.None) ? null : VehicleType.GetDescription(),
Stop.StopName,
Stop.City,
Stop.StationId,
Direction
})).Trim();
}
}
