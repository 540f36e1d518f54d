/*
 * Bundles the settings for one map view: markers, start position, zoom, destination and route.
 */
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.Controls
{
    public class MapParams
    {
        public IList<MapMarker> Markers { get; set; }
        public bool DrawLine { get; set; }
        public bool ShowUserPosition { get; set; }
        public Position InitPosition { get; set; }
        /// <summary>
        /// Nullable, like MapRoute below, because both types are structs; null means none is set.
        /// </summary>
        public Position? Destination { get; set; }
        public double ZoomFromKm { get; set; }
        public bool DirectionsIconVisible { get; set; }
        public MapRoute? MapRoute { get; set; }
    }
}
