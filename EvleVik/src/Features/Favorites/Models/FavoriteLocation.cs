/*
 * A saved favorite place with a name, address and coordinates that raises PropertyChanged when its
 * stored values change, so bound views can refresh. Each notifying setter compares the new value
 * with the current one and returns early when they match, so repeated assignments raise no event.
 * Distance and travel time are JSON-ignored runtime values stored without notification.
 * ToXamLocation builds a Xamarin.Essentials Location from the current coordinates.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using EvleVik.Helpers;
using Xamarin.Essentials;

namespace EvleVik.Features.Favorites.Models
{
  public class FavoriteLocation : INotifyPropertyChanged, ILiteDbEntity<Guid>
  {
    public virtual event PropertyChangedEventHandler PropertyChanged;

    public virtual Guid Id
    {
      get { return _Id; }
      set
      {
        if (_Id == value)
          return;

        _Id = value;
        NotifyOfPropertyChange(nameof(Id));
      }
    }
    private Guid _Id = Guid.Empty;

    public virtual int OrderIndex
    {
      get { return _OrderIndex; }
      set
      {
        if (_OrderIndex == value)
          return;

        _OrderIndex = value;
        NotifyOfPropertyChange(nameof(OrderIndex));
      }
    }
    int _OrderIndex = 0;

    public virtual string Name
    {
      get { return _Name; }
      set
      {
        // Ordinal comparison treats names differing only in letter case as a change, and treats
        // null replaced by null as no change.
        if (string.Equals(_Name, value, StringComparison.Ordinal))
          return;

        _Name = value;
        // AccessibilityName returns Name, so it is announced here too, keeping bindings to it
        // current whenever Name changes.
        NotifyOfPropertyChange(nameof(AccessibilityName));
        NotifyOfPropertyChange(nameof(Name));
      }
    }
    string _Name;

    public virtual string Address
    {
      get { return _Address; }
      set
      {
        if (string.Equals(_Address, value, StringComparison.Ordinal))
          return;

        _Address = value;
        NotifyOfPropertyChange(nameof(Address));
      }
    }
    string _Address;

    public virtual double Latitude
    {
      get { return _Latitude; }
      set
      {
        // Exact double equality is used, so NaN never matches itself and assigning NaN raises the
        // event every time.
        if (_Latitude == value)
          return;

        _Latitude = value;
        NotifyOfPropertyChange(nameof(Latitude));
      }
    }
    double _Latitude = 0.0;

    public virtual double Longitude
    {
      get { return _Longitude; }
      set
      {
        if (_Longitude == value)
          return;

        _Longitude = value;
        NotifyOfPropertyChange(nameof(Longitude));
      }
    }
    double _Longitude = 0.0;

    [JsonIgnore]
    public virtual string AccessibilityName
    {
      get { return Name; }
    }

    [JsonIgnore]
    public virtual double? DistanceToLocation
    {
      get { return _DistanceToLocation; }
      // No PropertyChanged is raised here, so bindings to this value do not refresh when it is
      // set.
      set { _DistanceToLocation = value; }
    }
    double? _DistanceToLocation = null;

    [JsonIgnore]
    public virtual TimeSpan? TimeToLocation
    {
      get { return _TimeToLocation; }
      set { _TimeToLocation = value; }
    }
    TimeSpan? _TimeToLocation = null;

    public virtual Location ToXamLocation()
    {
      return new Location(Latitude, Longitude);
    }

    protected void NotifyOfPropertyChange(string propertyName)
    {
      // Copying the delegate first means a subscriber removed between the null check and the call
      // cannot cause a null reference.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
