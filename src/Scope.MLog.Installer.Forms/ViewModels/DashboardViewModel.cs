/*
 * Feeds the home screen. LoadData first counts locally stored jobs by sync state, then asks the
 * server for the next upcoming draft job and for today's jobs, and turns those jobs into
 * per-status counters. Two messages drive it from elsewhere: "ResetData" nulls every value and
 * "DashboardRefresh" reloads. MLogClient, LocalJobService and NavigationService must be injected
 * before any load or command runs.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    class DashboardViewModel
        : BaseViewModel
    {
        public IMLogClient MLogClient { get; set; }

        public ISpeechService SpeechService { get; set; }
        public INotificationService NotificationService { get; set; }
        public IRoutingService NavigationService { get; set; }
        public ILocalJobService LocalJobService { get; set; }

        public DashboardViewModel()
        {
            // Logout sends "ResetData": the next user must not see these counts or this next job.
            MessagingCenter.Subscribe<AppShellViewModel>(this, "ResetData", sender =>
            {
                NextJob = null;
                // Null rather than zero keeps "not loaded yet" apart from a real count of zero.
                ScheduledJobs = CompletedJobs = InvalidJobs = VerifiedJobs = PendingSyncJobs = FailedSyncJobs = null;
            });
            // Any BaseViewModel can publish this, and the reload runs with the default skip and
            // clear.
            MessagingCenter.Subscribe<BaseViewModel>(this, "DashboardRefresh", async (sender) =>
            {
                await LoadData();
            });
        }

        private Job nextJob;
        public Job NextJob
        {
            get => nextJob;
            set => SetProperty(ref nextJob, value);
        }

        private int? scheduledJobs;
        public int? ScheduledJobs
        {
            get => scheduledJobs;
            set => SetProperty(ref scheduledJobs, value);
        }

        private int? completedJobs;
        public int? CompletedJobs
        {
            get => completedJobs;
            set => SetProperty(ref completedJobs, value);
        }

        private int? invalidJobs;
        public int? InvalidJobs
        {
            get => invalidJobs;
            set => SetProperty(ref invalidJobs, value);
        }

        private int? verifiedJobs;
        public int? VerifiedJobs
        {
            get => verifiedJobs;
            set => SetProperty(ref verifiedJobs, value);
        }

        private int? pendingSyncJobs;
        public int? PendingSyncJobs
        {
            get => pendingSyncJobs;
            set => SetProperty(ref pendingSyncJobs, value);
        }

        private int? failedSyncJobs;
        public int? FailedSyncJobs
        {
            get => failedSyncJobs;
            set => SetProperty(ref failedSyncJobs, value);
        }

        public ICommand StartJobCommand => new Command(async () =>
        {
            // Nothing happens when no draft job was found; the wizard route carries the job's Id
            // as a query parameter.
            if (nextJob != null)
                await NavigationService.NavigateTo($"jobWizard?jobId={nextJob.Id}");
            
        });

        public ICommand OpenSyncJobListCommand => new Command(async () => 
            await NavigationService.NavigateTo("syncJobList"));

        public override async Task LoadData(int skip = 0, bool clear = true)
        {
            // A pull-to-refresh already shows its own spinner, so the busy flag is raised only for
            // other loads.
            IsBusy = !IsRefreshing;
            // Both bounds come from the device's local day converted to UTC. For example, in a
            // UTC+2 zone local midnight becomes 22:00 UTC on the previous day, and endDate becomes
            // 21:59:59 UTC on the following day, one second before the next local midnight.
            var startDate = DateTime.Now.Date.ToUniversalTime();
            var endDate = startDate.AddDays(1).AddSeconds(-1);

            // The local sync counts are refreshed before the server calls, so they still update
            // when those calls fail.
            await SetDashboardSyncStats();

            try
            {
                // get all jobs for current day - to get the first next job and fill dashboard statistics
                var nextJobs = await MLogClient.GetInstallerJobs(new[]
                {
                    JobStatus.Draft
                }, DateTime.Now.ToUniversalTime(), null, 0, 1);

                var todaysJobs = await MLogClient.GetInstallerJobs(null, startDate, endDate, 0, 20);

                // When there is no upcoming draft job, NextJob becomes null, and StartJobCommand
                // treats that as nothing to start.
                NextJob = nextJobs.FirstOrDefault();
                SetDashboardStatistics(todaysJobs);

            }
            catch (OperationCanceledException oce)
            {
                Crashes.TrackError(oce);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                if (!IsOnline)
                    SnackBar.Error(AppResources.CheckInternet);
                else
                    SnackBar.Error(AppResources.ErrorLoadingData);
            }

            IsBusy = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Counts only the jobs the call above returned. Draft jobs show as scheduled and Confirmed
        /// jobs as verified, and statuses other than these four are counted nowhere.
        /// </summary>
        private void SetDashboardStatistics(List<Job> todaysJobs)
        {
            ScheduledJobs = todaysJobs.Where(s => s.Status == JobStatus.Draft).Count();
            CompletedJobs = todaysJobs.Where(s => s.Status == JobStatus.Completed).Count();
            InvalidJobs = todaysJobs.Where(s => s.Status == JobStatus.Invalid).Count();
            VerifiedJobs = todaysJobs.Where(s => s.Status == JobStatus.Confirmed).Count();
        }

        /// <summary>
        /// Pending and Faulted feed the pending-sync and failed-sync counters; other local states
        /// are not counted.
        /// </summary>
        private async Task SetDashboardSyncStats()
        {
            var localJobs = await LocalJobService.GetLocalJobs();

            PendingSyncJobs = localJobs.Where(s => s.LocalState == LocalState.Pending).Count();
            FailedSyncJobs = localJobs.Where(s => s.LocalState == LocalState.Faulted).Count();
        }
    }
}
