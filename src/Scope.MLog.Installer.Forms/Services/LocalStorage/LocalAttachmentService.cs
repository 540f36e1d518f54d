/*
 * Wraps a local repository of job attachments with lookups by id, by local key and by job, plus
 * store, update and delete. Both store overloads first query for a matching row and insert only
 * when that lookup comes back null, so storing an attachment that already matches does nothing;
 * update and delete pass straight through to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore;
using Scope.MLog.Installer.LocalStore.Entities;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    public class LocalAttachmentService : ILocalAttachmentService
    {
        /// <summary>
        /// Set from outside and never checked here; every method dereferences it, so it must be
        /// assigned before the first call.
        /// </summary>
        public ILocalRepository<LocalJobAttachment> LocalAttachmentRepository { get; set; }

        public async Task<LocalJobAttachment> GetAttachment(int id)
        {
            return await LocalAttachmentRepository.Get(s => s.Id == id);
        }

        public async Task<LocalJobAttachment> GetAttachmentByLocalKey(int localKey) {
            return await LocalAttachmentRepository.Get(localKey);
        }

        /// <summary>
        /// Loads every attachment and filters in memory; a jobId of 0 or below skips the filter and
        /// returns all rows, e.g. GetAttachments() returns everything while GetAttachments(7) keeps
        /// only rows with JobId 7.
        /// </summary>
        public async Task<IEnumerable<LocalJobAttachment>> GetAttachments(int jobId = 0)
        {
            var attachments = await LocalAttachmentRepository.Get();

            if (jobId > 0)
            {
                attachments = attachments.Where(s => s.JobId == jobId).ToList();
            }

            return attachments;
        }

        public async Task StoreAttachment(Attachment attachment) {

            var localAttachment = new LocalJobAttachment(attachment);

            //Check if localattachment already has been synchronosy stored
            var exisitingJobAttachment = await LocalAttachmentRepository.Get(s => s.Id == attachment.Id && s.FileId == attachment.FileId);

            // A match needs both Id and FileId, so an attachment with the same Id but a different
            // FileId is inserted as another row.
            if (exisitingJobAttachment == null)
            {
                await LocalAttachmentRepository.Insert(localAttachment);
            }
        }

        public async Task StoreAttachment(LocalJobAttachment attachment)
        {
            //Check if attachment already has been synchronosy stored
            var exisitingJobAttachment = attachment.Id > 0 ?
                await LocalAttachmentRepository.Get(s => s.Id == attachment.Id && s.JobId == attachment.JobId) :
                null;
            // An Id of 0 or below skips the id lookup and an empty Key skips the key lookup; the
            // row is inserted only when neither lookup finds a match, so an attachment with no Id
            // and no Key is always inserted.
            var exisitingAttachment = string.IsNullOrEmpty(attachment.Key) ?
                null :
                await LocalAttachmentRepository.Get(s => s.JobId == attachment.JobId && s.Key == attachment.Key);

            if (exisitingJobAttachment == null && exisitingAttachment == null) {
                await LocalAttachmentRepository.Insert(attachment);
            }
        }

        public async Task UpdateAttachment(LocalJobAttachment attachment) {
            await LocalAttachmentRepository.Update(attachment);
        }

        public async Task DeleteAttachment(LocalJobAttachment attachment) {
            await LocalAttachmentRepository.Delete(attachment);
        }
    }
}
