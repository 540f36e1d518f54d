/*
 * Renders a Xamarin.Forms CustomMap on Android with Google Maps. Each pin's marker is drawn from a
 * drawable named by the pin, and the renderer supplies its own info-window contents. The pin list
 * is taken from the Forms element when it changes, and map event handlers are attached once the
 * native map is ready. A marker click rebuilds the map's pins so the chosen one gets the green
 * icon and the rest the plain one, and each re-added pin comes back through CreateMarker. Markers
 * are tied back to pins only by comparing positions.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using CustomRenderer.Droid;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace CustomRenderer.Droid
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter
    {
        /// <summary>
        /// Pins of the current CustomMap, set in OnElementChanged; while this is null, every pin
        /// lookup returns null.
        /// </summary>
        IList<CustomPin> _customPins;
        /// <summary>
        /// Shared across calls, so every pin passed to MoveCameraToFitPins widens the same bounds
        /// rather than starting fresh.
        /// </summary>
        readonly LatLngBounds.Builder _latLngBuilder;

        public CustomMapRenderer(Context context) : base(context)
        {
            _latLngBuilder = new LatLngBounds.Builder();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooks the click handler from the previous element so a reused renderer does
                // not run it twice.
                NativeMap.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                var formsMap = (CustomMap)e.NewElement;
                _customPins = formsMap.CustomPins;
            }
        }

        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);

            // Handlers are attached here because NativeMap only exists once the map is ready.
            NativeMap.InfoWindowClick += OnInfoWindowClick;
            // Because GetInfoWindow returns null, the map keeps its default frame and fills it
            // with the view from GetInfoContents.
            NativeMap.SetInfoWindowAdapter(this);
            NativeMap.MarkerClick += Marker_Clicked;
        }

        void Marker_Clicked(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            // Marking the click handled stops the map's default click behavior for the marker, so
            // the pins are redrawn with the chosen one green, then its new marker shows the info
            // window.
            e.Handled = true;
            var pin = GetCustomPin(e.Marker);
            RedrawMarkers(e.Marker);
            GetMarkerForPin(pin)?.ShowInfoWindow();
        }

        protected override MarkerOptions CreateMarker(Pin pin)
        {
            // The base renderer calls this for each pin added to Map.Pins, which is how the icon
            // changes made in RedrawMarkers reach the screen.
            return DrawMarker(pin);
        }

        MarkerOptions DrawMarker(Pin pin)
        {
            var marker = new MarkerOptions();
            marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
            marker.SetTitle(pin.Label);
            // The pin's icon names a drawable; a pin without one keeps the default marker.
            if (pin is CustomPin customPin && !string.IsNullOrEmpty(customPin.Icon))
            {
                // The icon string must match a field name of Resource.Drawable, such as
                // "marker_green"; that field's int value is the resource id passed to the map.
                marker.SetIcon(BitmapDescriptorFactory.FromResource((int)typeof(Resource.Drawable).GetField(customPin.Icon).GetValue(null)));
            }

            // Puts the bottom centre of the icon on the position, so a pin-shaped image points at
            // the spot.
            marker.Anchor(0.5f, 1.0f);
                
            return marker;
        }

        void MoveCameraToFitPins(Pin pin)
        {
            LatLng pinLatLng = new LatLng(pin.Position.Latitude, pin.Position.Longitude);


            _latLngBuilder.Include(pinLatLng);

            LatLngBounds bounds = _latLngBuilder.Build();
            // The 10 is the padding in pixels kept between the bounds and the map edges.
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngBounds(bounds, 10);
            NativeMap.MoveCamera(cameraUpdate);
        }

        void MoveCameraToPoint(Pin pin)
        {
            LatLng pinLatLng = new LatLng(pin.Position.Latitude, pin.Position.Longitude);
            // The 10 is the zoom level.
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(pinLatLng, 10);
            NativeMap.MoveCamera(cameraUpdate);
        }

        void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            CustomPin myPin = GetCustomPin(e.Marker);
            // Every info window click must belong to a known pin; otherwise an exception is
            // thrown.
            if (myPin == null)
            {
                throw new Exception("Custom pin not found");
            }
        }

        public Android.Views.View GetInfoContents(Marker marker)
        {
            CustomPin myPin = GetCustomPin(marker);
            if (myPin == null)
            {
                throw new Exception("Custom pin not found");
            }

            return ReturnInfoView(myPin);
        }

        Android.Views.View ReturnInfoView(CustomPin customPin)
        {
            // Returns null when no inflater is available, which leaves the map to render its
            // default contents.
            if (Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) is LayoutInflater inflater)
            {
                Android.Views.View infoWindowView = inflater.Inflate(Resource.Layout.ExploreCustomInfoWindow, null);

                var infoWindowTitle = infoWindowView.FindViewById<TextView>(Resource.Id.InfoWindowTitle);
                var infoWindowSubtitle = infoWindowView.FindViewById<TextView>(Resource.Id.InfoWindowSubtitle);
                var infoWindowSubtext = infoWindowView.FindViewById<TextView>(Resource.Id.InfoWindowSubtext);

                if (infoWindowTitle != null)
                {
                    infoWindowTitle.Text = customPin.InfoWindow.Title;
                }

                if (infoWindowSubtitle != null)
                {
                    infoWindowSubtitle.Text = customPin.InfoWindow.Subtitle;
                }

                if (infoWindowSubtext != null)
                {
                    infoWindowSubtext.Text = customPin.InfoWindow.Subtext;
                }

                return infoWindowView;
            }
            
            return null;
        }


        public Android.Views.View GetInfoWindow(Marker marker)
        {
            return null;
        }

        CustomPin GetCustomPin(Marker annotation)
        {
            // Matches by exact latitude and longitude equality, so two pins at the same spot
            // resolve to the first one in the list.
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            if (_customPins == null)
            {
                return null;
            }
            foreach (var pin in _customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }

        void RedrawMarkers(Marker selectedMarker)
        {
            CustomPin selectedCustomPin = GetCustomPin(selectedMarker);
            // Clearing and re-adding every pin makes the base renderer recreate all markers, so
            // the clicked Marker object is stale afterward; Marker_Clicked therefore looks up the
            // new one with GetMarkerForPin.
            Map.Pins.Clear();
            selectedCustomPin.Icon = "marker_green";
            Map.Pins.Add(selectedCustomPin);

            // The selected pin goes in first, then every other pin is reset to the plain icon and
            // added after it.
            foreach (CustomPin pin in _customPins)
            {
                if (pin != selectedCustomPin)
                {
                    pin.Icon = "marker";
                    Map.Pins.Add(pin);
                }
            }
        }
    }
}
