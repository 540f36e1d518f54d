// Stands in for the Android.Gms.Maps binding (Google Maps) and the Xamarin.Forms.Maps.Android binding (MapRenderer):
// no tiles are drawn, but the map keeps its markers, asks its info window adapter and raises its events.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) => (Latitude, Longitude) = (latitude, longitude);
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder Include(LatLng point) => this;
            public LatLngBounds Build() => new LatLngBounds();
        }
    }

    /// <summary>A marker image: the drawable with this resource id.</summary>
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resourceId) => ResourceId = resourceId;
        internal int ResourceId { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId) => new BitmapDescriptor(resourceId);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title;
        internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions Anchor(float u, float v) => this;
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly GoogleMap map;
        internal Marker(GoogleMap map, MarkerOptions options) => (this.map, Position, Title, Icon) = (map, options.Position, options.Title, options.Icon?.ResourceId);
        public LatLng Position { get; }
        public string Title { get; }

        /// <summary>The drawable's resource id the marker is drawn with, or null for the default marker.</summary>
        public int? Icon { get; }

        public void Remove() => map.Markers.Remove(this);

        /// <summary>Shows the marker's info window, which the map's adapter supplies (GoogleMap.InfoWindow).</summary>
        public void ShowInfoWindow() => map.Show(this);
    }
}

namespace Android.Gms.Maps
{
    public sealed class CameraUpdate : Java.Lang.Object { }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngBounds(Model.LatLngBounds bounds, int padding) => new CameraUpdate();
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate();
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        IInfoWindowAdapter adapter;

        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        /// <summary>The markers on the map, in the order they were added.</summary>
        public List<Marker> Markers { get; } = new List<Marker>();

        /// <summary>The info window shown (the adapter's view), or null.</summary>
        public Android.Views.View InfoWindow { get; private set; }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            Markers.Add(marker);
            return marker;
        }

        /// <summary>Removes every marker, and with it the info window.</summary>
        public void Clear()
        {
            Markers.Clear();
            InfoWindow = null;
        }

        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => this.adapter = adapter;
        public void MoveCamera(CameraUpdate update) { }

        /// <summary>A tap on a marker: its info window shows unless a handler marks the tap handled.</summary>
        public void TapMarker(Marker marker)
        {
            var e = new MarkerClickEventArgs { Marker = marker };
            MarkerClick?.Invoke(this, e);
            if (!e.Handled) marker.ShowInfoWindow();
        }

        // The adapter draws the window; a marker removed meanwhile shows none.
        internal void Show(Marker marker)
        {
            var view = adapter?.GetInfoWindow(marker) ?? adapter?.GetInfoContents(marker);
            InfoWindow = Markers.Contains(marker) ? view : null;
        }

        public interface IInfoWindowAdapter
        {
            Android.Views.View GetInfoContents(Marker marker);
            Android.Views.View GetInfoWindow(Marker marker);
        }

        public sealed class InfoWindowClickEventArgs : EventArgs
        {
            public Marker Marker { get; internal set; }
        }

        public sealed class MarkerClickEventArgs : EventArgs
        {
            public Marker Marker { get; internal set; }
            public bool Handled { get; set; }
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    /// <summary>
    /// Renders a Forms map as the Android renderer does: the Google map comes ready later on the main thread
    /// (OnMapReady), then each pin becomes a marker through CreateMarker, and pin changes are followed.
    /// </summary>
    public class MapRenderer : VisualElementRenderer<Map>
    {
        public MapRenderer(Context context) : base(context) { }
        protected Map Map => Element;
        protected GoogleMap NativeMap { get; private set; }

        /// <summary>The Google map on screen, for tests and the phone stand-in (the binding keeps it protected).</summary>
        public GoogleMap ShownMap => NativeMap;

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null) ((INotifyCollectionChanged)e.OldElement.Pins).CollectionChanged -= OnPinsChanged;
            if (e.NewElement == null) return;
            ((INotifyCollectionChanged)e.NewElement.Pins).CollectionChanged += OnPinsChanged;
            MainThreadDispatcher.Post(() =>
            {
                NativeMap = new GoogleMap();
                OnMapReady(NativeMap);
                AddPins();
            });
        }

        protected virtual void OnMapReady(GoogleMap map) { }
        protected virtual MarkerOptions CreateMarker(Pin pin) => new MarkerOptions().SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude)).SetTitle(pin.Label);

        /// <summary>The marker drawn for the pin, or null.</summary>
        protected Marker GetMarkerForPin(Pin pin) => pin != null && markers.TryGetValue(pin, out var marker) ? marker : null;

        readonly Dictionary<Pin, Marker> markers = new Dictionary<Pin, Marker>();

        // A change on the main thread redraws the markers at once; one off it, or before the map is ready, once it is.
        void OnPinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MainThreadDispatcher.IsMainThread && NativeMap != null) AddPins();
            else MainThreadDispatcher.Post(() => { if (NativeMap != null) AddPins(); });
        }

        void AddPins()
        {
            NativeMap.Clear();
            markers.Clear();
            foreach (var pin in Element.Pins.ToList()) markers[pin] = NativeMap.AddMarker(CreateMarker(pin));
        }
    }
}
