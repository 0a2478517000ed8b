using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace SH.Shared.Transit.ObtenexLightRail
{
/// <summary>
/// Light-rail route and its ordered stops, with lookups by ID and by distance.
/// </summary>
public class ObtenexRouteDto
{
public virtual event PropertyChangedEventHandler PropertyChanged;
private string _routeId;

public virtual string RouteId
{
get => _routeId;
set => _routeId = value;
}

private string _routeName;

public virtual string RouteName
{
get => _routeName;
set => _routeName = value;
}
private List<ObtenexStopDto> _stops = new List<ObtenexStopDto>();

public virtual List<ObtenexStopDto> Stops
{
get => _stops;
set => _stops = value;
}

public virtual ObtenexStopDto FindStopById(string id)
{
// Ordinal match on StopId; gives null when nothing matches and throws if any stop has a null
// StopId.
ObtenexStopDto stop = Stops.FirstOrDefault(s => s.StopId.Equals(id));
return stop;
}

/// <summary>
/// Radius is in kilometres, as distances are worked out in kilometres; stops come back in route
/// order, and boundary distances count as nearby.
/// </summary>
public virtual IEnumerable<ObtenexStopDto> FindNearby(Location location, double radius)
{
List<ObtenexStopDto> nearby = new List<ObtenexStopDto>();

foreach (var stop in Stops)
{
double distance = Location.CalculateDistance(stop.Location, location, DistanceUnits.Kilometers);

if (distance <= radius)
{
nearby.Add(stop);
}
}
return nearby;
}
}
}
