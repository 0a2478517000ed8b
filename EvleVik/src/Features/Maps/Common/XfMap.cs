#region Using

using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

#endregion

namespace EvleVik.Features.Maps.Common
{
    /// <summary>
    /// Map control that exposes its region, radius, route, pins and circles as bindable properties.
    /// </summary>
    public class XfMap : Map
    {
        public virtual event EventHandler<XfMapEventArgs> MapMoved;

        public virtual MapSpan MapSpan => (MapSpan)GetValue(MapSpanProperty);

        /// <summary>
        /// Moves the visible region when the bound span changes; a null span leaves the map where
        /// it is.
        /// </summary>
        private static void MapSpanPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bindable is XfMap map) && (newValue is MapSpan mapSpan))
            {
                map.MoveToRegion(mapSpan);
            }
        }

        public virtual double? Radius
        {
            get => (double?)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public virtual Polyline Route => (Polyline)GetValue(RouteProperty);

        /// <summary>
        /// Removes the previous route line before adding the new one, so at most one route is
        /// drawn.
        /// </summary>
        private static void RoutePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = bindable as XfMap;

            if (map?.MapElements.Contains(oldValue as MapElement) == true)
            {
                map.MapElements.Remove(oldValue as MapElement);
            }

            if (newValue is Polyline polyline)
            {
                map?.MapElements.Add(polyline);
            }
        }

        public virtual ObservableCollection<XfPin> ObservablePins => (ObservableCollection<XfPin>)GetValue(ObservablePinsProperty);

        /// <summary>
        /// Resubscribes from the old collection to the new one and rebuilds the pins at once. This
        /// keeps a replaced collection from driving the map.
        /// </summary>
        private static void ObservablePinsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = bindable as XfMap;

            var oldPins = oldValue as ObservableCollection<XfPin>;
            var newPins = newValue as ObservableCollection<XfPin>;

            if (map == null)
            {
                return;
            }

            if (oldPins != null)
            {
                oldPins.CollectionChanged -= map.ObservablePins_CollectionChanged;
            }

            if (newPins != null)
            {
                newPins.CollectionChanged += map.ObservablePins_CollectionChanged;
            }

            // Passing the new collection as sender copies its current items; a null collection
            // just clears the pins.
            map.ObservablePins_CollectionChanged(newPins, null);
        }

        public virtual ObservableCollection<XfCircle> ObservableCircles => (ObservableCollection<XfCircle>)GetValue(ObservableCirclesProperty);

        private static void ObservableCirclesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var map = bindable as XfMap;

            var oldCircles = oldValue as ObservableCollection<XfCircle>;
            var newCircles = newValue as ObservableCollection<XfCircle>;

            if (map == null)
            {
                return;
            }

            if (oldCircles != null)
            {
                oldCircles.CollectionChanged -= map.ObservableCircles_CollectionChanged;
            }

            if (newCircles != null)
            {
                newCircles.CollectionChanged += map.ObservableCircles_CollectionChanged;
            }

            map.ObservableCircles_CollectionChanged(newCircles, null);
        }

        /// <summary>
        /// Every collection change rebuilds all pins from scratch instead of applying the change.
        /// </summary>
        private void ObservablePins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Pins.Clear();

            if (sender is System.Collections.Generic.IEnumerable<Pin> pins)
            {
                foreach (var pin in pins)
                {
                    Pins.Add(pin);
                }
            }
        }

        private void ObservableCircles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removes every circle element, including ones not added through the bound collection.
            // Other elements such as the route are kept.
            var circleOverlays = MapElements.Where(mapElement => mapElement is Circle).ToArray();

            foreach (var circleOverlay in circleOverlays)
            {
                MapElements.Remove(circleOverlay);
            }

            if (sender is System.Collections.Generic.IEnumerable<Circle> circles)
            {
                foreach (var circle in circles)
                {
                    MapElements.Add(circle);
                }
            }
        }

        /// <summary>
        /// Raises the move event before updating Radius, so handlers still read the previous
        /// radius.
        /// </summary>
        public virtual void OnMapMoved(XfMapEventArgs e)
        {
            MapMoved?.Invoke(this, e);

            Radius = e.Radius;
        }

        #region Bindables
        private static readonly System.Type DeclaringType = typeof(XfMap);

        public static readonly BindableProperty MapSpanProperty = BindableProperty.Create(nameof(MapSpan), typeof(MapSpan), DeclaringType, default(MapSpan), BindingMode.TwoWay, propertyChanged: MapSpanPropertyChanged);

        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double?), DeclaringType, default(double?), BindingMode.TwoWay);

        public static readonly BindableProperty RouteProperty = BindableProperty.Create(nameof(Route), typeof(Polyline), DeclaringType, default(Polyline), BindingMode.OneWay, propertyChanged: RoutePropertyChanged);

        public static readonly BindableProperty ObservablePinsProperty = BindableProperty.Create(nameof(ObservablePins), typeof(ObservableCollection<XfPin>), DeclaringType, default(ObservableCollection<XfPin>), BindingMode.TwoWay, propertyChanged: ObservablePinsPropertyChanged);

        public static readonly BindableProperty ObservableCirclesProperty = BindableProperty.Create(nameof(ObservableCircles), typeof(ObservableCollection<XfCircle>), DeclaringType, default(ObservableCollection<XfCircle>), BindingMode.TwoWay, propertyChanged: ObservableCirclesPropertyChanged);
		#endregion
	}
}
