/*
 * Shows the local copy of the job, loaded from local storage by job id in InitData, and offers a
 * phone call and a jump to the map page. Next is enabled once the load finishes.
 */
using System.Windows.Input;
using Newtonsoft.Json;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using System;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.Forms.Controls;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Services.Notification;

namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepVehicleDetailsViewModel : WizardStepViewModel
    {
        private LocalJob localJob;

        #region Services

        public IRoutingService RoutingService { get; set; }

        public ILocalJobService LocalJobService { get; set; }
        #endregion

        #region Properties

        public LocalJob LocalJob
        {
            get { return localJob; }
            set { SetProperty(ref localJob, value); }
        }

        #endregion

        #region Methods

        internal async override void InitData()
        {
            LocalJob = await LocalJobService.GetLocalJob(WizardJob.Id);
            NextEnabled = true;
        }

        /// <summary>
        /// Call the customer by trigering the phone call
        /// </summary>
        public ICommand CallAddressCommand => new Xamarin.Forms.Command<string>((phoneNo) => PhoneUtility.PhoneDial(phoneNo));

        /// <summary>
        /// Serialize current job to be loaded from on the map
        /// </summary>
        public ICommand OpenMapCommand => new Xamarin.Forms.Command(async () =>
        {
            var jobStr = JsonConvert.SerializeObject(WizardJob);

            //encode to turn it to all caps
            var jobByteStr = BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(jobStr));
            // Once the dashes are removed, "A" becomes "4100". This string carries only hex digits
            // in the query, and ByteUtility.StringToByteArray can turn it back into the original
            // bytes.
            jobByteStr = jobByteStr.Replace("-", "");

            await RoutingService.NavigateTo($"jobMap?jobParam={jobByteStr}");
        });
        #endregion

    }
}
