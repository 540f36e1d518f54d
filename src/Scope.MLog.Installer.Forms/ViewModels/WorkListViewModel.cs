/*
 * Drives the installer's work list. It loads committed and in-progress jobs from the API when
 * online, or from local storage when offline, and groups them by scheduled date into on-time,
 * upcoming and late sections. GetData is the paging hook of the base collection view model: it
 * syncs local changes before querying online, gathers pages in InstallerJobs and rebuilds Jobs
 * through SetJobs. Typed and scanned searches both reload from page zero through LoadData. A
 * separate command copies jobs, their attachments and dispatch units to local storage so the list
 * can work offline.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Services.Synchronization;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class WorkListViewModel : BaseCollectionViewModel<Job>
    {        
        public IRoutingService NavigationService { get; set; }
        
        public IMLogClient MLogClient { get; set; }
        
        public ILocalJobService LocalJobService { get; set; }
        
        public ILocalAttachmentService LocalAttachmentService { get; set; }
        
        public ILocalDispatchUnitService LocalDispatchUnitService { get; set; }

        public ISyncService SyncService { get; set; }

        /// <summary>
        /// Every job loaded since the last load with skip 0. SetJobs regroups from this list, not
        /// from the newest page alone.
        /// </summary>
        private IList<Job> InstallerJobs { get; set; }

        private ObservableCollection<JobWorkGroup> jobs;
        public ObservableCollection<JobWorkGroup> Jobs
        {
            get => jobs;
            set => SetProperty(ref jobs, value);
        }

        /// <summary>
        /// Refreshed from IsOnline at the start of each GetData call.
        /// </summary>
        private bool downloadAvailable;
        public bool DownloadAvailable
        {
            get => downloadAvailable;
            set => SetProperty(ref downloadAvailable, value);
        }

        /// <summary>
        /// Starts empty rather than null. In GetJobsPredicate an empty value means no text filter.
        /// </summary>
        private string searchStr = "";
        public string Search
        {
            get => searchStr;
            set => SetProperty(ref searchStr, value);
        }

        public ICommand StoreLocalCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsBusy = true;
                        // Window from midnight yesterday to one second before midnight the day
                        // after tomorrow, local time, the same as GetData. For example, on the
                        // 10th it runs from the 9th 00:00:00 to the 11th 23:59:59, with at most
                        // 500 jobs in one request.
                        var start = DateTime.Now.Date.AddDays(-1);
                        var end = start.AddDays(3).AddSeconds(-1);
                        var installerJobs = await MLogClient.GetInstallerJobsDetailed(new[] { JobStatus.Committed, JobStatus.InProgress }, start, end, 0, 500);
                        // Jobs are stored first, then each job's attachments, then dispatch units.
                        // An exception at any step skips the later steps and ends in the generic
                        // error message.
                        await LocalJobService.StoreJobs(installerJobs);
                        await StoreJobAttachments(installerJobs);
                        await StoreDispatchUnits();
                        SnackBar.Info(AppResources.JobsLocallyStored);
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        SnackBar.Error(AppResources.UnhandledError);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        public ICommand SearchJobsCommand
        {
            get
            {
                return new Command<string>(async (query) =>
                {
                    // The query argument is not read. The reload uses the Search property bound to
                    // the search bar, starting again at page zero.
                    PreEventRemainingItemsThreshold = true;
                    await LoadData(0);
                    IsBusy = false;
                });
            }
        }

        public ICommand OpenBarcodeScanerCommand 
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsBusy = true;
                        // The scan result does not come back from this call. It arrives later
                        // through the "BarcodeScanned" message handled in the constructor.
                        await NavigationService.PushModal(new BarcodeScannerPage());                      
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        SnackBar.Error(AppResources.UnhandledError);
                    }
                    finally
                    {
                        IsBusy = false;
                    }
                });
            }
        }

        public WorkListViewModel()
        {
            // Logout sends "ResetData": the next user must not see this list or its search. Busy
            // while clearing, so the emptied search bar does not reload the list.
            MessagingCenter.Subscribe<AppShellViewModel>(this, "ResetData", sender =>
            {
                IsBusy = true;
                Search = "";
                Items.Clear();
                Jobs = null;
                DataLoaded = false;
                IsBusy = false;
            });
            // Any BaseViewModel can send a scan result. SetBarcode turns it into a search.
            MessagingCenter.Subscribe<BaseViewModel, BarcodeResultModel>(this, "BarcodeScanned", async (sender, args) => 
            { 
                await SetBarcode(args); 
            });
        }

        public override async Task OnSelect(Job job)
        {
            await NavigationService.NavigateTo($"jobWizard?jobId={job.Id}");
        }

        /// <summary>
        /// Dates are compared by calendar day against today in UTC. For example, if today is the
        /// 10th, a job dated the 9th is late, the 10th is on time and the 11th is upcoming. Jobs
        /// without DateScheduled fall into no group, and empty groups are left out.
        /// </summary>
        public void SetJobs(List<Job> installerJobs)
        {
            if (Jobs == null)
            {
                Jobs = new ObservableCollection<JobWorkGroup>();
            }
            Jobs.Clear();

            var jobGroupsList = new List<JobWorkGroup>();
            var today = DateTime.UtcNow.Date;
            var todayJobs = installerJobs.Where(x => x.DateScheduled.HasValue && x.DateScheduled.Value.Date == today).ToList();
            var upcomingJobs = installerJobs.Where(x => x.DateScheduled.HasValue && x.DateScheduled.Value.Date > today).ToList();
            var lateJobs = installerJobs.Where(x => x.DateScheduled.HasValue && x.DateScheduled.Value.Date < today).ToList();
            
            if (todayJobs.Any())
            {
                jobGroupsList.Add(new JobWorkGroup(AppResources.OnTime, (Color)App.Resource("InfoColor"), todayJobs));
            }
            if (upcomingJobs.Any())
            {
                jobGroupsList.Add(new JobWorkGroup(AppResources.Upcoming, (Color)App.Resource("SuccessColor"), upcomingJobs));
            }
            if (lateJobs.Any())
            {
                jobGroupsList.Add(new JobWorkGroup(AppResources.Late, (Color)App.Resource("ErrorColor"), lateJobs));
            }
            
            // Groups appear in a fixed order: on time, upcoming, late.
            Jobs = new ObservableCollection<JobWorkGroup>(jobGroupsList);
        }

        public override async Task<List<Job>> GetData(int skip = 0)
        {
            DownloadAvailable = IsOnline;

            List<Job> jobs;
            var startDate = DateTime.Now.Date.AddDays(-1);
            var endDate = startDate.AddDays(3).AddSeconds(-1);
            
            if (IsOnline)
            {
                // Local changes are pushed before fetching, so the server list reflects them. Any
                // sync exception propagates out of GetData.
                await SyncWithServer();

                // Pages of 20 jobs, with the search applied by the server.
                jobs = await MLogClient.GetInstallerJobs(new[] { JobStatus.Committed, JobStatus.InProgress }, startDate, endDate, skip, 20, Search);
            }
            else
            {
                // The offline branch does not use skip. Each call filters all local jobs in
                // memory, leaving out those in the Completed local state.
                var localJobs = await LocalJobService.GetLocalJobs();
                var predicate = GetJobsPredicate(LocalState.Completed, Search);

                jobs = new List<Job>(localJobs.Where(predicate.Compile()).ToList());
                SnackBar.Info(AppResources.LocalDataLoaded);
            }

            // A later page is added to the jobs already listed, so the groups show every page.
            InstallerJobs = skip == 0 ? new List<Job>(jobs) : InstallerJobs.Concat(jobs).ToList();

            SetJobs(InstallerJobs.ToList());

            // Only the new page goes back to the base class. The grouped view was already rebuilt
            // from the accumulated list.
            return jobs;
        }

        private async Task SyncWithServer()
        {
            // The steps run one after another in this order: validate, upload attachments, clean
            // synced attachments, upload jobs, clean synced jobs.
            await SyncService.ValidateSyncJobs();
            await SyncService.SyncJobAttachments();
            await SyncService.CleanSyncedAttachments();
            await SyncService.SyncJobsWithServer();
            await SyncService.CleanSyncedJobs();
        }

        private async Task StoreJobAttachments(IList<Job> installerJobs)
        {
            foreach (var job in installerJobs)
            {
                // One API request per job, awaited one at a time, so the time taken grows with the
                // number of jobs.
                var attachments = await MLogClient.GetInstallerJobsAttachments(job.Id);
                foreach (var attachment in attachments)
                {
                    await LocalAttachmentService.StoreAttachment(attachment);
                }
            }
        }

        private async Task SetBarcode(BarcodeResultModel args)
        {
            // Null or empty scans leave the current search and list untouched.
            if (args == null || string.IsNullOrEmpty(args.ResultText))
            {
                return;
            }

            // Setting Search and reloading from page zero matches what SearchJobsCommand does.
            Search = args.ResultText;

            PreEventRemainingItemsThreshold = true;
            await LoadData(0);
            IsBusy = false;
        }

        private async Task StoreDispatchUnits()
        {
            var dispatchUnits = await MLogClient.GetDispatchUnits();
            // Existing units are cleared before storing, so local storage holds only the latest
            // list from the server.
            await LocalDispatchUnitService.CleanData();
            await LocalDispatchUnitService.StoreUnits(dispatchUnits);
        }

        /// <summary>
        /// Builds an expression that leaves out jobs in the given local state. When search is
        /// present, it also requires a case-insensitive substring match on the job number, tracking
        /// number, unit number, vehicle number, license plate or notes. Null fields are skipped.
        /// For example, "AB1" matches the license plate "xab12".
        /// </summary>
        private System.Linq.Expressions.Expression<Func<LocalJob, bool>> GetJobsPredicate(LocalState localState, string search = "")
        {
            if (string.IsNullOrEmpty(search))
            {
                return s => s.LocalState != localState;
            }

            // The search is lowered once here, while each field is lowered inside the expression.
            search = search.ToLower();

            return s => s.LocalState != localState
            && (s.JobNo.ToLower().Contains(search) ||
                (s.TrackingNo != null && s.TrackingNo.ToLower().Contains(search)) ||
                (s.UnitNo != null && s.UnitNo.ToLower().Contains(search)) ||
                (s.Vehicle != null && s.Vehicle.VehicleNo != null && s.Vehicle.VehicleNo.ToLower().Contains(search)) ||
                (s.Vehicle != null && s.Vehicle.LicensePlate != null && s.Vehicle.LicensePlate.ToLower().Contains(search)) ||
                (s.Notes != null && s.Notes.ToLower().Contains(search)));
        }
    }
}
