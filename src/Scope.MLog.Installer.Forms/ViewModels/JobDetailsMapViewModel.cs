/*
 * Shows a single job on a map. The job arrives as a hex-encoded query parameter: JobParam
 * unescapes it, and Init turns it back into bytes, decodes them as UTF-16 and deserializes the
 * JSON into Job. SetMapData fills in missing coordinates by geocoding the delivery address and
 * builds one marker and a start position. Those parameters go to the base InitMap on a background
 * task. Init does nothing unless JobParam has been set first.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    /// <summary>
    /// Shell navigation assigns JobParam from the "jobParam" query value.
    /// </summary>
    [QueryProperty(nameof(JobParam), "jobParam")]
    public class JobDetailsMapViewModel : MapViewModel
    {
        private string jobParam;
        private Job job;

        public async Task Init()
        {
            if (!string.IsNullOrEmpty(jobParam))
            {
                var list = ByteUtility.StringToByteArray(jobParam);
                // The bytes are read as UTF-16 (Encoding.Unicode), matching the encoding
                // JobDetailsViewModel.OpenMapCommand uses to build this parameter.
                var job = Newtonsoft.Json.JsonConvert.DeserializeObject<Job>(Encoding.Unicode.GetString(list));
                // Job must be assigned before SetMapData runs, because SetMapData passes the job
                // field, not its argument, to SetCoordinates.
                Job = job;
                var parameters = await SetMapData(job);
                // InitMap is started without being awaited, so Init returns before the map is set
                // up.
                Task.Run(() => base.InitMap(parameters));
            }
        }

        public string JobParam
        {
            get => jobParam;
            set
            {
                // The value arrives URL-escaped; unescaping it here means Init sees the plain hex
                // text.
                jobParam = System.Uri.UnescapeDataString(value);
                OnPropertyChanged(nameof(JobParam));
            }
        }

        public Job Job
        {
            get => job;
            set => SetProperty(ref job, value);
        }

        public ICommand CallAddressCommand => new Command((object number) => DialNumber(number));

        /// <summary>
        /// With no delivery address, the result has no markers or start position but still carries
        /// zoom, directions and user-position settings. If coordinates are still missing after
        /// geocoding, the bare MapParams returns early and has none of those settings.
        /// </summary>
        private async Task<MapParams> SetMapData(Job jobModel)
        {
            var mapParams = new MapParams();

            if (jobModel.DeliveryAddress != null)
            {
                jobModel = await SetCoordinates(job);

                if (!jobModel.DeliveryAddress.Latitude.HasValue || !jobModel.DeliveryAddress.Longitude.HasValue)
                {
                    return mapParams;
                }

                // Coordinates are stored as decimals and converted to double for Position.
                var position = new Position((double)jobModel.DeliveryAddress.Latitude.Value, (double)jobModel.DeliveryAddress.Longitude.Value);
                IList<MapMarker> markerList = new List<MapMarker>
                {
                    new MapMarker(position, jobModel.Status.ToString())
                    {
                        Info = new MarkerInfo
                        {
                            Title = jobModel.JobNo,
                            Content = jobModel.DeliveryAddress.Address,
                            Subtext = ""
                        }
                    }
                };
                mapParams.Markers = new List<Controls.MapMarker>(markerList);
                mapParams.InitPosition = position;
            }

            mapParams.ZoomFromKm = 50d;
            mapParams.DirectionsIconVisible = true;
            mapParams.ShowUserPosition = true;
            return mapParams;
        }

        private void DialNumber(object number)
        {
            if (number == null) return;

            var phoneNumber = number.ToString();
            if (string.IsNullOrEmpty(phoneNumber))
            {
                Controls.SnackBar.Error(AppResources.PhoneNotValid);
                return;
            }
            PhoneUtility.PhoneDial(phoneNumber);
        }

        /// <summary>
        /// Only the first geocoding result is used. A hit also shows an info snackbar
        /// (JobLocationNotAccurate), and any exception is reported and yields null.
        /// </summary>
        private async Task<Xamarin.Essentials.Location> GetCoordinatesFromAddress(string address)
        {
            if (string.IsNullOrEmpty(address)) return null;
            try
            {
                var locations = await Geocoding.GetLocationsAsync(address);

                var location = locations?.FirstOrDefault();
                if (location != null)
                {
                    Controls.SnackBar.Info(AppResources.JobLocationNotAccurate);
                    return location;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return null;
        }

        /// <summary>
        /// Geocoding runs only when latitude or longitude is missing. The result is written to both
        /// the argument and the Job property, then Job is re-announced so bound views pick up the
        /// coordinates.
        /// </summary>
        private async Task<Job> SetCoordinates(Job job)
        {
            if (!job.DeliveryAddress.Latitude.HasValue || !job.DeliveryAddress.Longitude.HasValue)
            {
                var location = await GetCoordinatesFromAddress(job.DeliveryAddress?.Address);

                if (location == null)
                {
                    Controls.SnackBar.Warning(AppResources.LocationNotFound);
                    return job;
                }

                job.DeliveryAddress.Latitude = (decimal?)location.Latitude;
                job.DeliveryAddress.Longitude = (decimal?)location.Longitude;
                this.Job.DeliveryAddress.Latitude = (decimal?)location.Latitude;
                this.Job.DeliveryAddress.Longitude = (decimal?)location.Longitude;
                OnPropertyChanged(nameof(Job));
            }
            return job;
        }
    }
}
