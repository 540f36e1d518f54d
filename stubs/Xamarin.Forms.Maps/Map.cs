// Stand-in for the Xamarin.Forms.Maps package: a map view that keeps its pins, routes and shown region (no tiles are drawn).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty VisibleRegionProperty =
            BindableProperty.Create(nameof(VisibleRegion), typeof(MapSpan), typeof(Map), null);

        public Map() { }

        /// <summary>
        /// VisibleRegion is set at once here; in Xamarin.Forms.Maps this constructor only records
        /// the region to move to, and VisibleRegion stays null until a renderer reports it.
        /// </summary>
        public Map(MapSpan region)
        {
            MoveToRegion(region);
        }

        /// <summary>Observable, so a renderer can follow added and removed pins.</summary>
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<MapElement> MapElements { get; } = new ObservableCollection<MapElement>();

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        /// <summary>The region on screen; without a map provider a move is shown at once.</summary>
        public MapSpan VisibleRegion
        {
            get => (MapSpan)GetValue(VisibleRegionProperty);
            private set => SetValue(VisibleRegionProperty, value);
        }

        public void MoveToRegion(MapSpan region) => VisibleRegion = region ?? throw new ArgumentNullException(nameof(region));
    }

    public class Pin : Element
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }
    }

    public abstract class MapElement : Element
    {
        public Color StrokeColor { get; set; } = Color.Black;

        public float StrokeWidth { get; set; } = 5;
    }

    public class Polyline : MapElement
    {
        public IList<Position> Geopath { get; } = new ObservableCollection<Position>();
    }
}
