/*
 * Loads one installer job by the id given in the route and exposes its status timeline, progress
 * flags, notes editing, phone dialing and navigation to the map and work wizard pages. GetData
 * parses JobId, fetches the job through MLogClient, and derives Verified, Completed,
 * JobInWorkProgress and AddressAvailable from the result. The attachment features come from
 * JobDetailsAttachmentViewModel. MLogClient and RoutingService are settable properties and must be
 * assigned before GetData or the commands run.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.Resources;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    /// <summary>
    /// Shell navigation assigns JobId from the "jobId" query value, unescaped in the setter.
    /// </summary>
    [QueryProperty(nameof(JobId), "jobId")]
    public class JobDetailsViewModel : JobDetailsAttachmentViewModel
    {
        private string jobId;
        private bool isNotesWindowOpen;
        private JobStatusModel verified;
        private JobStatusModel completed;
        private bool jobInWorkProgress;
        private bool addressAvailable;

        public IMLogClient MLogClient { get; set; }
        public IRoutingService RoutingService { get; set; }

        public string JobId
        {
            get => jobId;
            set
            {
                jobId = System.Uri.UnescapeDataString(value);
                OnPropertyChanged(nameof(JobId));
            }
        }

        public bool IsNotesWindowOpen
        {
            get => isNotesWindowOpen;
            set => SetProperty(ref isNotesWindowOpen, value);
        }
        public JobStatusModel Verified { get => verified; set => SetProperty(ref verified, value); }
        public JobStatusModel Completed { get => completed; set => SetProperty(ref completed, value); }
        public bool JobInWorkProgress { get => jobInWorkProgress; set => SetProperty(ref jobInWorkProgress, value); }
        public bool AddressAvailable { get => addressAvailable; set => SetProperty(ref addressAvailable, value); }

        /// <summary>
        /// int.Parse throws if jobId is null or not numeric, so navigation must pass a number. For
        /// example, "jobId=42" gives Id 42 for the fetch.
        /// </summary>
        public override async Task<Job> GetData()
        {
            Id = int.Parse(jobId);
            var job = await MLogClient.GetInstallerJobById(Id);
            SetJobTimeline(job);
            // Both InProgress and AvailableAgain count as work in progress.
            JobInWorkProgress = job.Status == JobStatus.InProgress || job.Status == JobStatus.AvailableAgain;
            AddressAvailable = job.DeliveryAddress != null && !string.IsNullOrEmpty(job.DeliveryAddress.Address);
            return job;
        }

        private void SetJobTimeline(Job job)
        {
            // Because the statuses are sorted by DateCreated, Verified and Completed each hold the
            // earliest status of that kind, or null if there is none.
            var jobstatus = job.JobStatuses.OrderBy(s => s.DateCreated);
            Verified = jobstatus.Where(s => s.Status == JobStatus.Verified).FirstOrDefault();
            Completed = jobstatus.Where(s => s.Status == JobStatus.Completed).FirstOrDefault();
        }

        public ICommand OpenMapCommand => new Command(async () =>
        {
            // Item becomes JSON, then UTF-16 bytes, then hex pairs. For example, "{" gives bytes
            // 7B 00, which BitConverter writes as "7B-00"; after the dashes are removed it becomes
            // "7B00". Every character turns into four hex digits that need no escaping, and
            // JobDetailsMapViewModel.Init reverses these steps.
            string jsonString = JsonConvert.SerializeObject(Item);
            var encodedStr = BitConverter.ToString(Encoding.Unicode.GetBytes(jsonString));
            encodedStr = encodedStr.Replace("-", "");
            await RoutingService.NavigateTo("jobMap?jobParam=" + encodedStr);
        });

        public ICommand CallAddressCommand => new Command((object number) => DialNumber(number));

        public ICommand OpenEditNotesCommand => new Command(() => IsNotesWindowOpen = true);

        public ICommand UpdateJobNotesCommand => new Command(async () =>
        {
            // Item.Notes is presumably bound to the editor, so the text sent is whatever the user
            // typed; the window closes only after the save succeeds, else the error is shown.
            try
            {
                await MLogClient.UpdateInstallerJobNotes(Id, Item.Notes);
                OnPropertyChanged(nameof(Item));
                IsNotesWindowOpen = false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Controls.SnackBar.Error(AppResources.UnhandledError);
            }
        });

        public ICommand CloseEditNotesCommand => new Command(() => IsNotesWindowOpen = false);

        /// <summary>
        /// The route uses Item.Id, the loaded job's id, rather than the JobId string.
        /// </summary>
        public ICommand NavigateToWorkWizardCommand => new Command(async () =>
            await RoutingService.NavigateTo($"jobWizard?jobId={Item.Id}")
       );

        /// <summary>
        /// A null parameter is ignored silently, while an empty string shows the invalid-phone
        /// snackbar.
        /// </summary>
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
    }
}
