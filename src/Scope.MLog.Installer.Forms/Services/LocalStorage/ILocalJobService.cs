/*
 * Local job store: Core Job models go in singly or in bulk, while reads, updates and deletes use
 * LocalJob entities, fetched all at once or by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore.Entities;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    public interface ILocalJobService
    {
        Task StoreJob(Job job);
        Task StoreJobs(IEnumerable<Job> jobs);
        Task<IList<LocalJob>> GetLocalJobs();
        Task<LocalJob> GetLocalJob(int id);
        Task UpdateLocalJob(LocalJob localJob);
        Task DeleteJob(LocalJob localJob);
    }
}
