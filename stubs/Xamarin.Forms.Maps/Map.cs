// Stand-in for Xamarin.Forms.Maps' Map, Pin and map elements. There is no map renderer here: the map
// is a plain view whose visible region follows MoveToRegion, shown on the text screen as one line
// ("map: Street, center ..., radius ... km; pins: ...; circles: n; lines: n (points)").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public enum MapType { Street, Satellite, Hybrid }
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }
        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
    }

    public class MapElement : Element
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(MapElement), Color.Default);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(MapElement), 5f);

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
    }

    public class Circle : MapElement
    {
        public static readonly BindableProperty CenterProperty = BindableProperty.Create(nameof(Center), typeof(Position), typeof(Circle), default(Position));
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(Distance), typeof(Circle), default(Distance));
        public static readonly BindableProperty FillColorProperty = BindableProperty.Create(nameof(FillColor), typeof(Color), typeof(Circle), Color.Default);

        public Position Center { get => (Position)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public Distance Radius { get => (Distance)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public Color FillColor { get => (Color)GetValue(FillColorProperty); set => SetValue(FillColorProperty, value); }
    }

    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new ObservableCollection<Position>();
    }

    public class Map : ContentView
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street,
            propertyChanged: (b, _, __) => ((Map)b).Describe());

        readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        readonly ObservableCollection<MapElement> _elements = new ObservableCollection<MapElement>();
        readonly Label _text = new Label();
        HashSet<BindableObject> _watched = new HashSet<BindableObject>();

        public Map()
        {
            Content = _text;
            _pins.CollectionChanged += (_, __) => Watch();
            _elements.CollectionChanged += (_, __) => Watch();
            Describe();
        }

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public IList<Pin> Pins => _pins;
        public IList<MapElement> MapElements => _elements;
        /// <summary>
        /// This stays null until the first MoveToRegion call and then changes only through that
        /// call. In Xamarin.Forms.Maps the renderer sets it once the map is shown and again as the
        /// user pans or zooms.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>Shows the region at once (no animation, no renderer).</summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
            Describe();
        }

        void Watch()
        {
            var current = new HashSet<BindableObject>(_pins.Cast<BindableObject>().Concat(_elements));
            foreach (var o in _watched.Where(o => !current.Contains(o))) o.PropertyChanged -= ItemChanged;
            foreach (var o in current.Where(o => !_watched.Contains(o))) o.PropertyChanged += ItemChanged;
            _watched = current;
            Describe();
        }

        void ItemChanged(object sender, PropertyChangedEventArgs e) => Describe();

        void Describe()
        {
            string F(double d) => d.ToString("0.####", CultureInfo.InvariantCulture);
            var text = "map: " + MapType;
            if (VisibleRegion != null)
                text += $", center {VisibleRegion.Center}, radius {F(VisibleRegion.Radius.Kilometers)} km";
            if (_pins.Count > 0)
                text += "; pins: " + string.Join(" | ", _pins.ToList().Select(p => $"{p.Label} {p.Position}"));
            var circles = _elements.OfType<Circle>().Count();
            if (circles > 0) text += $"; circles: {circles}";
            var lines = _elements.OfType<Polyline>().ToList();
            if (lines.Count > 0) text += $"; lines: {lines.Count} ({lines.Sum(l => l.Geopath.Count)} points)";
            _text.Text = text;
        }
    }
}
