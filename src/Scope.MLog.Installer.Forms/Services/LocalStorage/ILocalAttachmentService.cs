/*
 * Local attachment store: StoreAttachment accepts either a Core Attachment or a LocalJobAttachment
 * entity, while reads, updates and deletes work only with the entity form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore.Entities;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    public interface ILocalAttachmentService
    {
        Task StoreAttachment(Attachment attachment);
        Task StoreAttachment(LocalJobAttachment attachment);
        Task<LocalJobAttachment> GetAttachment(int id);
        Task<LocalJobAttachment> GetAttachmentByLocalKey(int localKey);
        /// <summary>
        /// When jobId is omitted, it defaults to 0.
        /// </summary>
        Task<IEnumerable<LocalJobAttachment>> GetAttachments(int jobId = 0);
        Task UpdateAttachment(LocalJobAttachment attachment);
        Task DeleteAttachment(LocalJobAttachment attachment);
    }
}
