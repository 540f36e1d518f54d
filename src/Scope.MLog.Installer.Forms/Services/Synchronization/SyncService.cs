/*
 * Pushes work done offline to the server and tidies local storage afterwards. Jobs and attachments
 * carry a LocalState in which None means pending; the sync methods move items to Synchronized or
 * Failed and save that state locally, and the clean methods delete rows already Synchronized.
 * SyncJobsWithServer completes a job only when none of its attachments is Failed, so uploading
 * attachments first through SyncJobAttachments lets failures block the job. Before completing,
 * each job is checked against the server, and jobs missing there or whose status differs are
 * deleted locally instead of being sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Core.Models.Enum;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.LocalStore.Entities;
using Scope.MLog.Installer.Resources;
using JobCompletionPutModel = Scope.MLog.Installer.Core.Models.JobCompletionPutModel;

namespace Scope.MLog.Installer.Forms.Services.Synchronization
{
    public class SyncService : ISyncService
    {
        /// <summary>
        /// Collaborators are property-injected and not checked; all three must be set before any
        /// method runs.
        /// </summary>
        public IMLogClient MLogClient { get; set; }
        public ILocalJobService LocalJobService { get; set; }
        public ILocalAttachmentService LocalAttachmentService { get; set; }

        public async Task<IEnumerable<LocalJob>> GetSyncFailedJobs()
        {
            var jobs = await LocalJobService.GetLocalJobs();
            return jobs.Where(s => s.LocalState == LocalState.Failed).ToList();
        }

        /// <summary>
        /// Only pending (None) jobs are processed; Failed jobs are skipped, and Synchronized ones
        /// are left for CleanSyncedJobs to delete.
        /// </summary>
        public async Task SyncJobsWithServer()
        {   
            var unsyncedJobs = await LocalJobService.GetLocalJobs();
            var availableJobs = unsyncedJobs.Where(s => s.LocalState == LocalState.None).ToList();

            foreach (var availableJob in availableJobs)
            {
                var attachmentsForJob = await LocalAttachmentService.GetAttachments(availableJob.Id);

                // A job with a Failed attachment is marked Failed without contacting the server;
                // attachments that are still pending do not block completion.
                if (attachmentsForJob.Any(s => s.LocalState == LocalState.Failed))
                {
                    availableJob.LocalState = LocalState.Failed;
                    availableJob.SyncMessage = AppResources.AttachmentSyncFailed;
                    await LocalJobService.UpdateLocalJob(availableJob);
                }
                else
                {
                    await CompleteJob(availableJob);
                }
            }
        }

        public async Task CleanSyncedJobs()
        {
            var jobs = await LocalJobService.GetLocalJobs();
            var syncedJobs = jobs.Where(s => s.LocalState == LocalState.Synchronized).ToList();

            foreach (var job in syncedJobs)
            {
                await LocalJobService.DeleteJob(job);
            }
        }

        /// <summary>
        /// Uses the same server check as CompleteJob without completing anything: pending jobs
        /// missing on the server or with a changed status are deleted, and any other server error
        /// is rethrown, which stops the loop at that job.
        /// </summary>
        public async Task ValidateSyncJobs()
        {
            var localJobs = await LocalJobService.GetLocalJobs();
            var availableJobs = localJobs.Where(s => s.LocalState == LocalState.None).ToList();

            foreach (var localJob in availableJobs)
            {
                if (!await JobIsValidToSync(localJob))
                {
                    await LocalJobService.DeleteJob(localJob);
                }
            }
        }

        /// <summary>
        /// A jobId of 0 uploads the pending attachments of every job. Upload failures do not throw;
        /// each failing attachment is saved as Failed, and the loop moves on to the next one.
        /// </summary>
        public async Task SyncJobAttachments(int jobId = 0)
        {
            var attachments = await LocalAttachmentService.GetAttachments(jobId);
            var attachmentsToUpload = attachments.Where(s => s.LocalState == LocalState.None).ToList();

            foreach (var attachment in attachmentsToUpload) {
                await UploadAttachment(attachment);
            }
        }

        public async Task SyncJobAttachment(JobAttachment jobAttachment) {
            var attachments = await LocalAttachmentService.GetAttachments(jobAttachment.JobId);
            // Matches on LocalPath within the job; if several rows share the path the first is
            // used, and no match returns without doing anything.
            var attachment = attachments.Where(s => s.LocalPath == jobAttachment.LocalPath).FirstOrDefault();

            if (attachment == null)
                return;

            await UploadAttachment(attachment);

            // Reloaded by local key because UploadAttachment records the outcome in storage
            // instead of throwing, so the stored LocalState shows whether the upload succeeded.
            attachment = await LocalAttachmentService.GetAttachmentByLocalKey(attachment.LocalKey);

            if (attachment != null && attachment.LocalState == LocalState.Failed)
            {
                throw new ApplicationException(AppResources.AttachmentSyncFailed);
            }

            // On success the local row is removed at once instead of waiting for
            // CleanSyncedAttachments.
            await LocalAttachmentService.DeleteAttachment(attachment);
        }

        public async Task CleanSyncedAttachments(int jobId = 0)
        {
            var attachments = await LocalAttachmentService.GetAttachments(jobId);
            var syncedAttachments = attachments.Where(s => s.LocalState == LocalState.Synchronized).ToList();

            foreach (var attachment in syncedAttachments)
            {
                await LocalAttachmentService.DeleteAttachment(attachment);
            }
        }

        private async Task<bool> JobIsValidToSync(LocalJob localJob)
        {
            try
            {
                var serverJob = await MLogClient.GetInstallerJobById(localJob.Id);
                // Valid only when the server returns the job and its status equals the local one;
                // a local status that differs from the server's makes the job invalid.
                return serverJob != null && serverJob.Status == localJob.Status;
            }
            catch(UnsuccessfulResponseException ex)
            {
                Crashes.TrackError(ex);

                // Only the JobNotFound reason counts as invalid; other unsuccessful responses and
                // all other exceptions are logged and then rethrown to the caller.
                if(ex.Reason == "JobNotFound")
                {
                    return false;
                }

                throw ex;
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                throw ex;
            }
        }

        private async Task UploadAttachment(LocalJobAttachment localJobAttachment)
        {
            try
            {
                // The file is opened read-only and stays open for the whole upload, and the state
                // becomes Synchronized only after the upload call returns.
                using (var fStream = File.Open(localJobAttachment.LocalPath, FileMode.Open, FileAccess.Read)) {
                    await MLogClient.UploadAttachment(localJobAttachment.JobId, localJobAttachment.FileName, fStream, localJobAttachment.MediaType, localJobAttachment.Key);
                    localJobAttachment.LocalState = LocalState.Synchronized;
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a missing file at LocalPath, is logged and stored as
                // Failed with the exception message instead of propagating.
                Crashes.TrackError(ex);
                localJobAttachment.LocalState = LocalState.Failed;
                localJobAttachment.SyncMessage = ex.Message;
            }
            finally
            {
                // Runs on both success and failure, so the new LocalState is written back in both
                // cases.
                await LocalAttachmentService.UpdateAttachment(localJobAttachment);
            }
        }

        private async Task CompleteJob(LocalJob localJob)
        {
            // Starts as None, so if an exception other than UnsuccessfulResponseException escapes,
            // the finally block writes the job back as pending for a later sync while the
            // exception propagates.
            var syncState = LocalState.None;
            var syncMessage = string.Empty;

            try
            {
                if (!await JobIsValidToSync(localJob))
                {
                    await LocalJobService.DeleteJob(localJob);
                    return;
                }

                // OnHold jobs are recompleted with only the note and installation fields; every
                // other status sends a full completion that also carries the unit number and
                // odometer.
                if (localJob.Status == JobStatus.OnHold)
                {
                    await MLogClient.RecompleteJob(localJob.Id, new JobCompletionPutModel() {
                        Note = localJob.AdditionalNotes,
                        InstallationSide = localJob.InstallationSide,
                        InstallationPlace = localJob.InstallationPlace
                    });
                }
                else {
                    await MLogClient.CompleteJob(localJob.Id, new JobCompletionPutModel() {
                        UnitNo = localJob.UnitNo,
                        Note = localJob.AdditionalNotes,
                        Odometer = localJob.Odometer,
                        InstallationSide = localJob.InstallationSide,
                        InstallationPlace = localJob.InstallationPlace
                    });
                }
                
                syncState = LocalState.Synchronized;
            }
            catch(UnsuccessfulResponseException ex)
            {
                // A server rejection marks the job Failed and uses the server's reason as its sync
                // message.
                syncState = LocalState.Failed;
                syncMessage = ex.Reason;
            }
            finally
            {
                localJob.LocalState = syncState;
                localJob.SyncMessage = syncMessage;

                await LocalJobService.UpdateLocalJob(localJob);
            }
        }
    }
}
