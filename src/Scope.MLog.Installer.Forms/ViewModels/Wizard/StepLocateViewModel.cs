/*
 * Shows the job's delivery address on a map for the locate step. The map work is delegated to a
 * MapViewModel resolved from the app container, and this class forwards its commands and methods.
 * InitData builds MapParams from the wizard job, geocoding the address when the job has no
 * coordinates and writing the result back. It then hands the params to the map and exposes the
 * resulting CustomMap. Any failure while loading is tracked and shown as an error, and Next is
 * enabled only after the map is set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.Forms.ViewModels.Interfaces;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepLocateViewModel : WizardStepViewModel, IMapViewModel
    {
        #region Members

        /// <summary>
        /// Resolved once per instance; the constructor copies its commands, so they are shared with
        /// it rather than defined here.
        /// </summary>
        internal IMapViewModel MapViewModel { get; set; } = App.Resolve<MapViewModel>();
        private CustomMap map;

        #endregion

        #region Commands

        public ICommand SateliteViewCommand { get; set; }
        public ICommand OpenDirectionsCommand { get; set; }
        public ICommand CallAddressCommand => new Xamarin.Forms.Command<string>((number) => PhoneUtility.PhoneDial(number));

        #endregion

        #region Public Properties

        public CustomMap Map
        {
            get => map;
            set => SetProperty(ref map, value);
        }

        #endregion

        #region Methods

        public StepLocateViewModel()
        {
            SateliteViewCommand = MapViewModel.SateliteViewCommand;
            OpenDirectionsCommand = MapViewModel.OpenDirectionsCommand;
        }

        internal async override void InitData()
        {
            try
            {
                // WizardJob itself is passed in, so the coordinates that SetCoordinates writes
                // land on WizardJob.
                InitMap(await SetMapData(WizardJob));
                Map = MapViewModel.Map;
                NextEnabled = true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                SnackBar.Error(AppResources.UnhandledError);
            }
        }

        public void ClearRoute()
        {
            MapViewModel.ClearRoute();
        }

        public void InitMap(MapParams mapParams = null)
        {
            MapViewModel.InitMap(mapParams);
        }

        public void MoveToPoint(Position position, double zoom)
        {
            MapViewModel.MoveToPoint(position, zoom);
        }

        public void RefreshRoute(MapRoute mapRoute)
        {
            MapViewModel.RefreshRoute(mapRoute);
        }

        private async Task<MapParams> SetMapData(Job job)
        {
            var parameters = new MapParams();
            // Without a delivery address, the params carry no marker or start position, only the
            // zoom and display flags set below.
            if (job.DeliveryAddress != null)
            {
                //try and get coords from sql if not user geolocate to find the addresses - in this case users might select different address then the recommanded one
                job = await SetCoordinates(job);

                if (!job.DeliveryAddress.Latitude.HasValue || !job.DeliveryAddress.Longitude.HasValue)
                {
                    // Returning here skips the zoom, directions and user-position settings, so
                    // none of them is set by this method.
                    return parameters;
                }

                // Latitude and Longitude are decimals on the address and are converted to double
                // for the map Position.
                var jobPosition = new Position((double)job.DeliveryAddress.Latitude.Value, (double)job.DeliveryAddress.Longitude.Value);
                IList<MapMarker> markers = new List<MapMarker>
                {
                    new MapMarker(jobPosition, $"{job.Status}")
                    {
                        Info = new MarkerInfo
                        {
                            Title = job.JobNo,
                            Content = job.DeliveryAddress.Address,
                            Subtext = ""
                        }
                    }
                };

                parameters.Markers = new List<MapMarker>(markers);
                parameters.InitPosition = jobPosition;
            }

            parameters.ZoomFromKm = 50;
            parameters.DirectionsIconVisible = true;
            parameters.ShowUserPosition = true;
            return parameters;
        }

        private async Task<Location> GetCoordinatesFromAddress(string address)
        {
            if (string.IsNullOrEmpty(address)) { return null; }
            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);

                // Only the first match is used, and the user is shown an info snack bar each time
                // one is found.
                var loc = locations?.FirstOrDefault();
                if (loc != null)
                {
                    SnackBar.Info(AppResources.JobLocationNotAccurate);
                    return loc;
                }

            }
            catch (Exception e)
            {
                // Geocoding errors are tracked but not shown; the caller then treats the address
                // as not found.
                Crashes.TrackError(e);
            }

            return null;
        }

        private async Task<Job> SetCoordinates(Job job)
        {
            // Geocoding runs when either coordinate is missing, and both coordinates are then
            // replaced.
            if (job.DeliveryAddress.Latitude == null || job.DeliveryAddress.Longitude == null)
            {
                var jobLocation = await GetCoordinatesFromAddress(job.DeliveryAddress?.Address);
                if(jobLocation == null)
                {
                    SnackBar.Warning(AppResources.LocationNotFound);
                    return job;
                }

                job.DeliveryAddress.Latitude = (decimal)jobLocation.Latitude;
                job.DeliveryAddress.Longitude = (decimal)jobLocation.Longitude;

                // In InitData the job passed in is WizardJob, so these lines set the same values
                // again; OnPropertyChanged then refreshes bindings on WizardJob.
                WizardJob.DeliveryAddress.Latitude = (decimal)jobLocation.Latitude;
                WizardJob.DeliveryAddress.Longitude = (decimal)jobLocation.Longitude;
                OnPropertyChanged(nameof(WizardJob));
            }

            return job;
        }

        #endregion
    }
}
