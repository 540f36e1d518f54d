/*
 * Lists the jobs stored on the device that still need the server, in a Pending group for jobs
 * waiting to sync and a Failed group for jobs in the error state. Loading reads every local job
 * but groups only those two states, so jobs in any other state are returned and not shown. The
 * sync command runs the sync steps in order, reloads the list and tells the dashboard to refresh.
 * The reset command clears the data entered on a job, deletes its unsynced attachments and puts it
 * back to not started. Both commands set IsBusy for their whole run and report any exception
 * through crash tracking and an error snackbar.
 */
using Microsoft.AppCenter.Crashes;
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
    public class SynchronizedJobListViewModel : BaseCollectionViewModel<LocalJob>
    {
        #region ==PROPERTIES==
        public ILocalJobService LocalJobService { get; set; }
        public ILocalAttachmentService LocalAttachmentService { get; set; }

        public IRoutingService RoutingService { get; set; }
        public ISyncService SyncService { get; set; }

        private ObservableCollection<LocalJobWorkGroup> jobs;
        public ObservableCollection<LocalJobWorkGroup> Jobs
        {
            get => jobs;
            set => SetProperty(ref jobs, value);
        }

        private bool uploadAvailable;
        public bool UploadAvailable
        {
            get => uploadAvailable; 
            set => SetProperty(ref uploadAvailable, value);
        }

        public ICommand SyncWithServerCommand
        {
            get
            {
                // The getter builds a new Command on every read.
                return new Command(async () =>
                {
                    try
                    {
                        IsBusy = true;
                        await SyncWithServer();
                        await GetData();
                        // The dashboard refresh is sent only after a successful sync and reload; a
                        // failure skips it.
                        MessagingCenter.Send<BaseViewModel>(this, "DashboardRefresh");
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

        public ICommand ResetLocalJobCommand
        {
            get
            {
                return new Command<LocalJob>(async (LocalJob job) =>
                {
                    try
                    {
                        IsBusy = true;
                        await ResetLocalJob(job);
                        await GetData();
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        SnackBar.Error(AppResources.UnhandledError);
                    }
                    finally
                    {
                        IsBusy = false;
                        // Unlike the sync command, the refresh message is sent in finally, so it
                        // also goes out when the reset fails.
                        MessagingCenter.Send<BaseViewModel>(this, "DashboardRefresh");
                    }
                });
            }
        }
        #endregion
        /// <summary>
        /// Opens the job wizard with the selected job's id in the query string.
        /// </summary>
        public override async Task OnSelect(LocalJob job)
            => await RoutingService.NavigateTo($"jobWizard?jobId={job.Id}");

        public override async Task<List<LocalJob>> GetData(int skip = 0)
        {
            // Upload availability follows the connection state at the time the list is loaded.
            UploadAvailable = IsOnline;
            List<LocalJob> jobs = (await LocalJobService.GetLocalJobs()).ToList();
            SetJobGroups(jobs);
            // Returns the full list, including jobs in states that SetJobGroups leaves out.
            return jobs;
        }

        #region ==HELPERS==
        private void SetJobGroups(List<LocalJob> jobs)
        {
            List<LocalJobWorkGroup> groups = new List<LocalJobWorkGroup>();
            List<LocalJob> pendingJobs = jobs.Where(x => x.LocalState == Installer.LocalStore.Entities.LocalState.Waiting_to_sync).ToList();
            List<LocalJob> failedJobs = jobs.Where(x => x.LocalState == Installer.LocalStore.Entities.LocalState.Error).ToList();

            // Groups with no jobs are left out, so with nothing pending or failed Jobs becomes an
            // empty collection.
            if (pendingJobs.Any())
            {
                groups.Add(new LocalJobWorkGroup(AppResources.Pending, (Color)App.Resource("InfoColor"), pendingJobs));
            }

            if (failedJobs.Any())
            {
                groups.Add(new LocalJobWorkGroup(AppResources.Failed, (Color)App.Resource("ErrorColor"), failedJobs));
            }

            // Replaces the whole collection, so the view gets one property change instead of item
            // updates.
            Jobs = new ObservableCollection<LocalJobWorkGroup>(groups);
        }

        private async Task SyncWithServer()
        {
            // Each step is awaited before the next: attachments are uploaded and cleaned before
            // the jobs themselves; an exception stops the remaining steps and reaches the
            // command's catch.
            await SyncService.ValidateSyncJobs();
            await SyncService.SyncJobAttachments();
            await SyncService.CleanSyncedAttachments();
            await SyncService.SyncJobsWithServer();
            await SyncService.CleanSyncedJobs();
        }

        private async Task ResetLocalJob(LocalJob job)
        {
            // Clears the fields entered on the job and returns it to not started, with a sync
            // message saying it was reset.
            job.AdditionalNotes = "";
            job.UnitNo = "";
            job.Odometer = null;
            job.LocalState = LocalStore.Entities.LocalState.Not_started;
            job.SyncMessage = "Job reset";
            IEnumerable<LocalJobAttachment> localAttachments = await LocalAttachmentService.GetAttachments(job.Id);
            foreach (var localAttachment in localAttachments)
            {
                // Only attachments still waiting to sync are deleted; attachments already on the
                // server stay.
                if (localAttachment.LocalState == LocalStore.Entities.LocalState.Waiting_to_sync)
                {
                    await LocalAttachmentService.DeleteAttachment(localAttachment);
                }
            }
            // The reset job is saved only after all attachment deletions succeed; if one throws,
            // the stored job keeps its old values.
            await LocalJobService.UpdateLocalJob(job);
        }
        #endregion
    }
}
