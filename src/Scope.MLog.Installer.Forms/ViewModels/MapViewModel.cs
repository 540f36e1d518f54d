/*
 * Builds a CustomMap from optional MapParams, with pins for the markers, an optional route
 * polyline, the user's position and a directions button, and lets the user switch between street
 * and satellite views. InitMap replaces the whole Map object on each call, so MoveToPoint,
 * RefreshRoute and ClearRoute, which act on the map field, work on the map that InitMap created
 * most recently and need it to have run first. The params passed to InitMap are kept so the
 * directions command can open the platform maps app in driving mode.
 */
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Collections.Generic;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class MapViewModel : BaseViewModel, IMapViewModel
    {
        private readonly IList<CustomPin> pins;
        private MapParams mapParams;
        public ICommand SateliteViewCommand { get; set; }
        public ICommand OpenDirectionsCommand { get; set; }

        private CustomMap map;
        public CustomMap Map 
        {
            get => map; 
            set
            {
                map = value;
                OnPropertyChanged(nameof(Map));
            }
        }

        public MapViewModel()
        {
            SateliteViewCommand = new Command(() => 
            {
                // Toggles the map type, then picks the icon from the new type so the icon and the
                // view always change together.
                Map.MapType = Map.MapType == MapType.Satellite ? MapType.Street : MapType.Satellite;
                Map.MapTypeIcon = Map.MapType == MapType.Satellite ? "\uf59f" : "\uf7a2";
            });
            OpenDirectionsCommand = new Command(async () => await OpenNativeDirectionsAsync());
            pins = new List<CustomPin>();
        }

        #region ==INTERFACE IMPLEMENTATION== 
        public void InitMap(MapParams mapParams = null)
        {
            this.mapParams = mapParams;
            // Markers count only when the list has at least one entry; an empty list is treated
            // like no params.
            bool showMarkers = mapParams != null && mapParams.Markers != null && mapParams.Markers.Count > 0;
            // Clears the pins of the map about to be replaced before a new map is assigned.
            if (Map != null && Map.CustomPins != null && Map.CustomPins.Count > 0)
            {
                Map.CustomPins.Clear();
            }

            // The starting region is used only when there are markers and an initial position.
            // Example: ZoomFromKm 2 centres the map on InitPosition with a 2 km radius; otherwise
            // the map uses its default region.
            Map = showMarkers && mapParams.InitPosition != null ? new CustomMap(GetMapSpan(mapParams.InitPosition, mapParams.ZoomFromKm)) : new CustomMap();
            Map.IsShowingUser = mapParams != null ? mapParams.ShowUserPosition : false;
            Map.MapType = MapType.Street;
            Map.MapTypeIcon = "\uf7A2";
            // The directions icon shows only with an initial position, which is the fallback
            // target for OpenNativeDirectionsAsync.
            Map.ShowDirectionIcon = mapParams != null && mapParams.InitPosition != null ? mapParams.DirectionsIconVisible : false;
            // A route is drawn only when markers exist; a route passed without markers is ignored
            // here.
            if (showMarkers)
            {
                if (mapParams.MapRoute != null)
                {
                    DrawRoute(mapParams.MapRoute.Value);
                }
            }
            SetPins(mapParams);
        }

        /// <summary>
        /// The zoom value is a radius in kilometres, the same unit as ZoomFromKm.
        /// </summary>
        public void MoveToPoint(Position position, double zoom)
        {
            map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(zoom)));
        }

        public void RefreshRoute(MapRoute mapRoute)
        {
            // Removes every map element, not only an earlier route, and leaves the map empty when
            // the new route has no positions.
            map.MapElements.Clear();
            if (mapRoute.Positions == null)
            {
                return;
            }

            var polyline = new Polyline 
            { 
                StrokeColor = Color.Blue, 
                StrokeWidth = 12 
            };
            
            // An empty position list adds no polyline, so the map stays cleared.
            if (mapRoute.Positions != null && mapRoute.Positions.Count > 0)
            {
                foreach (var point in mapRoute.Positions)
                {
                    polyline.Geopath.Add(point);
                }

                map.MapElements.Add(polyline);
            }
        }

        public void ClearRoute()
        {
            map.MapElements.Clear();
        }
        #endregion
        #region ==HELPERS==
        MapSpan GetMapSpan(Position position, double zoomInKm)
            => MapSpan.FromCenterAndRadius(position, Distance.FromKilometers(zoomInKm));

        private void SetPins(MapParams mapParams)
        {
            // Makes sure CustomPins exists even when there are no markers to add.
            Map.CustomPins = Map.CustomPins ?? new List<CustomPin>();
            if (mapParams == null || mapParams.Markers == null || mapParams.Markers.Count <= 0)
            {
                return;
            }

            foreach(var marker in mapParams?.Markers)
            {
                // Each marker's Info maps Title to Title, Content to Subtitle and Subtext to
                // Subtext.
                InfoWindow window = new InfoWindow { Title = marker.Info.Title, Subtitle = marker.Info.Content, Subtext = marker.Info.Subtext };
                AddPin(marker.Position, marker.Name, marker.Address, window);
            }
        }

        private void AddPin(Position position, string label, string address = null, InfoWindow infoWindow = null)
        {
            CustomPin pin = new CustomPin
            {
                Label = label,
                Address = address,
                Type = PinType.Place,
                Position = position,
                InfoWindow = infoWindow
            };
            // Each pin goes into the view model's own list, the map's CustomPins, and Pins, which
            // the map control displays.
            pins.Add(pin);
            Map.CustomPins.Add(pin);
            Map.Pins.Add(pin);
        }

        async Task OpenNativeDirectionsAsync()
        {
            if (mapParams == null)
            {
                return;
            }

            // Directions go to Destination when it is set and to the initial position otherwise.
            Position position = mapParams.Destination ?? mapParams.InitPosition;
            var location = new Location(position.Latitude, position.Longitude);
            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Driving };

            await Xamarin.Essentials.Map.OpenAsync(location, options);
        }

        /// <summary>
        /// Unlike RefreshRoute this does not clear existing elements; it is only called on a
        /// freshly created map.
        /// </summary>
        private void DrawRoute(MapRoute mapRoute)
        {
            var polyline = new Polyline
            {
                StrokeColor = Color.Blue,
                StrokeWidth = 12
            };

            if (mapRoute.Positions != null && mapRoute.Positions.Count > 0)
            {
                foreach (var point in mapRoute.Positions)
                {
                    polyline.Geopath.Add(point);
                }
                
                map.MapElements.Add(polyline);
            }
        }
        #endregion
    }
}
