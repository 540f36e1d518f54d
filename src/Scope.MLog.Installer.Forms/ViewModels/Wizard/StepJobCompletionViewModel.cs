/*
 * Finishes a job from the last wizard step, online or offline. Online, CompleteJobAsync first
 * pushes the job's attachments through the sync service and stops if any are left in conflict. It
 * then sends the completion to the API, marks the local job Completed and cleans up synced data.
 * Offline, it stores the notes, odometer and unit number on the local job as Cached. Success in
 * either path navigates back; any failure goes to crash tracking and a snack bar and keeps the
 * user on the step.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Exceptions;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Services.Synchronization;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;


namespace Scope.MLog.Installer.Forms.ViewModels.Wizard
{
    public class StepJobCompletionViewModel : WizardStepViewModel
    {
        int? odometer;
        string additionalNotes = string.Empty;

        #region Properties

        public IMLogClient MLogClient { get; set; }

        public IRoutingService RoutingService { get; set; }

        public ILocalJobService LocalJobService { get; set; }

        public ILocalAttachmentService LocalAttachmentService { get; set; }

        public ISyncService SyncService { get; set; }

        /// <summary>
        /// Gets the complete job command.
        /// </summary>
        /// <value>The complete job command.</value>
        public ICommand CompleteJobCommand
        {
            get
            {
                // A new Command is created on each read of the property, and each one runs a
                // single completion.
                return new Command(async () =>
                {
                    await CompleteJobAsync();
                });
            }
        }

        public string AdditionalNotes
        {
            get { return additionalNotes; }
            set { SetProperty(ref additionalNotes, value); }
        }

        public int? Odometer
        {
            get { return odometer; }
            set { SetProperty(ref odometer, value); }
        }

        #endregion

        #region Method

        internal override void InitData()
        {
            // With this set, CompleteJobAsync takes the cached path when the device is offline.
            OfflineModeAvailable = true;

            NextEnabled = true;
                Odometer = WizardJob.Odometer;
            AdditionalNotes = WizardJob.AdditionalNotes;
        }

        /// <summary>
        /// Stores the odometer on the wizard job and on the local job straight away, before the job
        /// is completed. It does not change the bound Odometer property.
        /// </summary>
        public async Task StoreOdometerLocal(int odometerVal)
        {
            WizardJob.Odometer = odometerVal;
            var job = await LocalJobService.GetLocalJob(WizardJob.Id);
            if (job != null)
            {
                job.Odometer = odometerVal;
                await LocalJobService.UpdateLocalJob(job);
            }
        }

        /// <summary>
        /// Completes the job async
        /// </summary>
        /// <returns>The job async.</returns>
        public async Task CompleteJobAsync()
        {
            try
            {
                IsBusy = true;

                // If the device is offline and OfflineModeAvailable is false, nothing is saved,
                // but the step still navigates back.
                if (IsOnline)
                {
                    // Attachments go first: a conflict throws SyncFailedException, and the job is
                    // then never completed on the server.
                    await SyncAttachmentWithServer(); // try to sync the attachemnts first
                    await CompleteOnline();
                    // Cleanup runs only after the server has accepted the completion.
                    await SyncService.CleanSyncedAttachments(WizardJob.Id);
                    await SyncService.CleanSyncedJobs();
                }
                else if (!IsOnline && OfflineModeAvailable)
                {
                    await CompleteLocal(WizardJob);
                }

                // Reached only when no exception was thrown, so any failure keeps the user on this
                // step.
                await RoutingService.GoBack();
            }
            catch (SyncFailedException e)
            {
                Crashes.TrackError(e);

                SnackBar.Error(Resources.AppResources.AttachmentSyncFailed);
            }
            catch (UnsuccessfulResponseException e)
            {
                Crashes.TrackError(e);

                SnackBar.Error(e.Reason);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                SnackBar.Error(Resources.AppResources.UnhandledError);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Completes the on line.
        /// </summary>
        /// <returns>The on line.</returns>
        async Task CompleteOnline()
        {
            int jobId = WizardJob.Id;

            try
            {
                // A job in Error status is recompleted through a separate call whose model carries
                // no UnitNo.
                if(WizardJob.Status != Core.Models.Enum.JobStatus.Error)
                {
                    await MLogClient.CompleteJob(jobId, new JobCompletionPutModel
                    {
                        UnitNo = WizardJob.UnitNo,
                        Note = AdditionalNotes,
                        Odometer = Odometer,
                        InstallationPlace = WizardJob.InstallationPlace,
                        InstallationSide = WizardJob.InstallationSide
                    });
                }
                else
                {
                    await MLogClient.RecompleteJob(jobId, new JobCompletionPutModel
                    {
                        Note = AdditionalNotes,
                        Odometer = Odometer,
                        InstallationPlace = WizardJob.InstallationPlace,
                        InstallationSide = WizardJob.InstallationSide
                    });
                }

                // mark local job as completed if complete sent successfuly
                var job = await LocalJobService.GetLocalJob(jobId);
                if(job != null)
                {
                    job.LocalState = LocalState.Completed; // set local state to Completed
                    await LocalJobService.UpdateLocalJob(job);
                }

                // Broadcasts "DashboardRefresh" with this view model as sender, for any subscriber
                // listening on that message name.
                MessagingCenter.Send<BaseViewModel>(this, "DashboardRefresh");
                SnackBar.Success(Resources.AppResources.JobCompleted);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Completes the local.
        /// </summary>
        /// <param name="wizardJob">Wizard job.</param>
        async Task CompleteLocal(WizardJob wizardJob)
        {
            // Placement and side are not copied here, because StepInstallationPlacementViewModel
            // writes them to the local job when they are chosen. If no local job exists, the
            // offline completion is not recorded.
            var localJob = await LocalJobService.GetLocalJob(wizardJob.Id);
            if(localJob != null)
            {
                localJob.UnitNo = wizardJob.UnitNo;
                localJob.AdditionalNotes = AdditionalNotes;
                localJob.Odometer = Odometer;
                // Cached is the state the offline path leaves; the online path sets Completed
                // instead.
                localJob.LocalState = LocalState.Cached;
                await LocalJobService.UpdateLocalJob(localJob);
            }
        }

        /// <summary>
        /// Synss the attachment with server.
        /// </summary>
        /// <returns>The attachment with server.</returns>
        private async Task SyncAttachmentWithServer()
        {
            await SyncService.SyncJobAttachments(WizardJob.Id);
            // Attachments are read again after syncing so that their updated LocalState is the one
            // checked.
            var attachments = await LocalAttachmentService.GetAttachments(WizardJob.Id);
            // throw SyncFailedException if an attachment is in conflict state. meaning it is not sent successfuly
            if(attachments.Any(s => s.LocalState == LocalState.Conflict))
            {
                throw new SyncFailedException("Attachemtn sync failed");
            }
        }

        #endregion
    }
}
