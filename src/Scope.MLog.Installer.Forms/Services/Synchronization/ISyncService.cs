/*
 * Syncs local jobs with the server, reports failed jobs as LocalJob entities, and syncs, validates
 * or cleans jobs and their attachments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.LocalStore.Entities;

namespace Scope.MLog.Installer.Forms.Services.Synchronization
{
    public interface ISyncService
    {
        Task SyncJobsWithServer();

        Task<IEnumerable<LocalJob>> GetSyncFailedJobs();

        /// <summary>
        /// The jobId parameter defaults to 0 here and in CleanSyncedAttachments.
        /// </summary>
        Task SyncJobAttachments(int jobId = 0);
        Task SyncJobAttachment(JobAttachment attachment);

        Task ValidateSyncJobs();
        Task CleanSyncedJobs();
        Task CleanSyncedAttachments(int jobId = 0);
    }
}
