using Scope.MLog.Api.Progress;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.Core.Models.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Scope.MLog.Api
{
    /// <summary>
    /// API used by the installer app. Every call except Login and Logout uses the session token.
    /// </summary>
    public interface IMLogClient
    {
        Task<bool> IsAuthenticated();
        /// <summary>
        /// Throws GetTokenException for bad credentials and InstallerRoleMissingExcpetion for a
        /// non-installer user.
        /// </summary>
        Task Login(string username, string password);
        void Logout();
        Task RefreshSelf();
        /// <summary>
        /// skip is a count of items to skip; it is sent as the index of the page of top items that
        /// starts there, rounded up, so a count past a short last page asks for the empty page after it.
        /// </summary>
        Task<List<Job>> GetInstallerJobs(JobStatus[] statuses = null, DateTime? scheduledFrom = null, DateTime? scheduledTo = null, int skip = 0, int top = 20, string search = "");
        Task<List<Job>> GetInstallerJobsDetailed(JobStatus[] statuses = null, DateTime? scheduledFrom = null, DateTime? scheduledTo = null, int skip = 0, int top = 500);
        Task<Job> GetInstallerJobById(int jobId);
        Task UpdateInstallerJobNotes(int jobId, string notes);
        Task<object> ValidateDevice(int jobId, string unitNo);
        Task<object> CompleteJob(int jobId, JobCompletionPutModel jobCompletionPutModel);
        Task<object> RecompleteJob(int jobId, JobCompletionPutModel jobCompletionPutModel);
        Task<Unit> GetCurrentVehicleUnitByJobById(int jobId);
        Task<List<Attachment>> GetInstallerJobsAttachments(
            int jobId);
        Task UpdateInstallerJobsAttachments(
            AttachmentPutModel attachmentPutModel);
        Task UploadAttachment(int jobId, string fileName, Stream stream, string mediaType, string key = null);
        /// <summary>
        /// The returned stream must be disposed by the caller.
        /// </summary>
        Task<Stream> GetAttachmentStream(int jobId, int attachmentId);
        Task DeleteAttachment(int jobId, int attachmentId);
        /// <summary>
        /// Same as UploadAttachment, but progressReporter is called as the bytes are sent.
        /// </summary>
        Task UploadAttachmentWithProgress(int jobId, string fileName, Stream stream, string mediaType, IProgress<UploadBytesProgress> progressReporter, string key = null);
        Task<MProfilerUnitConnection> GetMProfilerUnitConnection(int jobId, string unitId);
        Task<List<MProfilerIncomingData>> GetMProfilerIncomingData(int jobId, string unitId, int eventCount = 1);
        Task<IList<DispatchUnit>> GetDispatchUnits();
    }
}
