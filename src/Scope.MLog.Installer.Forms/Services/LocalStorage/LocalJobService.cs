using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core.Models;
using Scope.MLog.Installer.LocalStore;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.LocalStore.Entities;
using Newtonsoft.Json;

namespace Scope.MLog.Installer.Forms.Services.LocalStorage
{
    /// <summary>
    /// Service that stores jobs and their related entities in the local database
    /// </summary>
    public class LocalJobService : ILocalJobService
    {
        /// <summary>
        /// REST Client for accessing MLog
        /// </summary>
        public IMLogClient MLogClient { get; set; }

        /// <summary>
        /// Provides access to the LocalJobDeliveryAddress repository
        /// </summary>
        public ILocalRepository<LocalJobDeliveryAddress> LocalJobDeliveryAddressRepository { get; set; }
        /// <summary>
        /// Provides access to the LocalVehicle repository
        /// </summary>
        public ILocalRepository<LocalVehicle> LocalVehicleRepository { get; set; }
        /// <summary>
        /// Provides access to the LocalUnit repository
        /// </summary>
        public ILocalRepository<LocalUnit> LocalUnitRepository { get; set; }
        /// <summary>
        /// Provides access to the LocalJobCategory repository
        /// </summary>
        public ILocalRepository<LocalJobCategory> LocalJobCategoryRepository { get; set; }
        /// <summary>
        /// Provides access to the LocalJob repository
        /// </summary>
        public ILocalRepository<LocalJob> LocalJobRepository { get; set; }
        /// <summary>
        /// Provides access to the LocalJobAttachment repository
        /// </summary>
        public ILocalRepository<LocalJobAttachment> LocalAttachmentRepository { get; set; }


        /// <summary>
        /// Returns the LocalJob that has the specified Id
        /// </summary>
        /// <param name="id">Job Id to search for</param>
        /// <returns>The Job that has the specified Id</returns>
        public async Task<LocalJob> GetLocalJob(int id)
        {
            // Returns null when no job has this Id; related entities are loaded only for a job
            // that was found.
            var job = await LocalJobRepository.Get(s => s.Id== id);
            if (job == null)
            {
                return null;
            }

            // GetJobStructure fills the related entities on this same instance and returns it.
            job = await GetJobStructure(job);

            return job;
        }

        /// <summary>
        /// Returns all Local Jobs
        /// </summary>
        /// <returns>All Local Jobs</returns>
        public async Task<IList<LocalJob>> GetLocalJobs()
        {
            IList<LocalJob> jobs = new List<LocalJob>();

            // Each job loads its related rows with separate queries, so the query count grows with
            // the number of jobs.
            foreach (var dbJob in await LocalJobRepository.Get())
            {
                var job = await GetJobStructure(dbJob);
                jobs.Add(job);
            }

            return jobs;
        }

        /// <summary>
        /// Stores the Job that has been returned by the API
        /// </summary>
        /// <param name="job">Job to store</param>
        /// <returns></returns>
        public async Task StoreJob(Job job)
        {
            await StoreJobStructure(job);
        }

        /// <summary>
        /// Stores a collection of jobs
        /// </summary>
        /// <param name="jobs">Jobs to store</param>
        /// <returns></returns>
        public async Task StoreJobs(IEnumerable<Job> jobs)
        {
            foreach(var job in jobs)
            {
                await StoreJobStructure(job);
            }
        }

        /// <summary>
        /// Updates a LocalJob Object
        /// </summary>
        /// <param name="localJob">LocalJob to update</param>
        /// <returns></returns>
        public async Task UpdateLocalJob(LocalJob localJob)
        {
            await LocalJobRepository.Update(localJob);
        }

        /// <summary>
        /// Deletes the specified job
        /// </summary>
        /// <param name="localJob">LocalJob Object to delete</param>
        /// <returns></returns>
        public async Task DeleteJob(LocalJob localJob)
        {
            // The related rows go first, including attachments whose JobId matches this job's Id;
            // the job row itself is removed last.
            await DeleteJobStructure(localJob);

            await LocalJobRepository.Delete(localJob);
        }

        /// <summary>
        /// Stores the white Job structure (Job, Vehicle, JobCategory, etc)
        /// </summary>
        /// <param name="job">Job object to use for storage</param>
        /// <returns></returns>
        private async Task StoreJobStructure(Job job)
        {
            // convert job and save
            var localJob = new LocalJob(job);

            // Storing an existing Id replaces it. The old related rows and the old job row are
            // deleted, and new ones are inserted with new local keys.
            var existingJob = await LocalJobRepository.Get(s => s.Id == job.Id);
            if(existingJob != null)
            {
                // Passing false keeps the attachments. They are matched by job Id, not by a local
                // key, so they stay linked after the job is stored again.
                await DeleteJobStructure(existingJob, false);
                await LocalJobRepository.Delete(existingJob);

                // These fields are carried over from the stored row, so data from the API does not
                // overwrite the sync state or the values entered on the device.
                localJob.LocalState = existingJob.LocalState;
                localJob.SyncMessage = existingJob.SyncMessage;
                localJob.UnitNo = existingJob.UnitNo;
                localJob.Odometer = existingJob.Odometer;
                localJob.InstallationPlace = existingJob.InstallationPlace;
                localJob.InstallationSide = existingJob.InstallationSide;
            }

            // Each Store call sets a key or blob on localJob. They must all run before the Insert
            // below so the inserted row holds those keys.
            localJob = await StoreJobCategory(job, localJob);
            localJob = await StoreVehicle(job, localJob);
            localJob = await StoreDeliveryAddress(job, localJob);
            localJob = await StoreUnits(job, localJob);
            localJob = StoreJobStatuses(job, localJob);

            // This is an Insert rather than an Update because any existing row with this Id was
            // deleted above.
            await LocalJobRepository.Insert(localJob);
        }

        /// <summary>
        /// Builds the white Job structure (Job, Vehicle, JobCategory, etc)
        /// </summary>
        /// <param name="job">LocalJob Object</param>
        /// <returns>Local Job with Subentities</returns>
        private async Task<LocalJob> GetJobStructure(LocalJob job)
        {
            // Vehicle
            var vehicle = await LocalVehicleRepository.Get(s => s.LocalKey == job.LocalVehicleId);
            // This is null when no vehicle row has this key, for example when the job was stored
            // without a vehicle.
            job.Vehicle = vehicle;

            // Category
            job = await GetCategory(job);

            // JobStatuses - Blobed
            job = GetJobStatuses(job);

            // DeliveryAddress
            var deliveryAddress = await LocalJobDeliveryAddressRepository.Get(s => s.LocalKey == job.DeliveryAddressId);
            job.DeliveryAddress = deliveryAddress;

            // DispatchedUnit
            var dispatchedUnit = await LocalUnitRepository.Get(s => s.LocalKey == job.DispatchedUnitId);
            job.DispatchedUnit = dispatchedUnit;

            // ReceiptedUnit
            var receiptedUnit = await LocalUnitRepository.Get(s => s.LocalKey == job.ReceiptedUnitId);
            job.ReceiptedUnit = receiptedUnit;

            return job;
        }

        /// <summary>
        /// Builds the category as part of a job structure
        /// Sets Tasks and Attachment from blobs
        /// </summary>
        /// <param name="job">Job to set the category for</param>
        /// <returns>Job with category assigned</returns>
        private async Task<LocalJob> GetCategory(LocalJob job)
        {
            var category = await LocalJobCategoryRepository.Get(s => s.LocalKey == job.LocalJobCategoryId);
            if(category == null)
                return job;            

            // A non-empty blob takes precedence. Otherwise Tasks keeps whatever value it had when
            // loaded.
            category.Tasks = string.IsNullOrEmpty(category.TasksBlobed) ? category.Tasks : JsonConvert.DeserializeObject<List<NameDescription>>(category.TasksBlobed);
            category.Attachments = string.IsNullOrEmpty(category.AttachmentsBlobed) ? category.Attachments : JsonConvert.DeserializeObject<List<NameDescription>>(category.AttachmentsBlobed);
            job.Category = category;

            return job;
        }

        /// <summary>
        /// Builds the job statuses as part of the job structure
        /// </summary>
        /// <param name="job">Job to get the statuses for</param>
        /// <returns>Job with statuses assigned</returns>
        private LocalJob GetJobStatuses(LocalJob job)
        {
            // All statuses are kept as one JSON text column on the job row rather than in a table
            // of their own.
            var statuses = JsonConvert.DeserializeObject<ICollection<JobStatusModel>>(job.JobStatusesBlobed);

            job.JobStatuses = statuses;
            return job;
        }            

        /// <summary>
        /// Stores the vehicle as part of a job structure
        /// </summary>
        /// <param name="job">Job object to store the vehicle to</param>
        /// <param name="localJob">LocalJob entity to attach the vehicle to</param>
        /// <returns>LocalJob Entity with attached vehicle key</returns>
        private async Task<LocalJob> StoreVehicle(Job job, LocalJob localJob)
        {
            // Without a vehicle, LocalVehicleId keeps the value set by the LocalJob constructor.
            if (job.Vehicle == null)
                return localJob;

            var locVehicle = new LocalVehicle(job.Vehicle);
            await LocalVehicleRepository.Insert(locVehicle);

            // The key is read after Insert, so the repository must have assigned it by then.
            localJob.LocalVehicleId = locVehicle.LocalKey;

            return localJob;
        }

        /// <summary>
        /// Stores the jobcategory as part of a job structure
        /// </summary>
        /// <param name="job">Job object to store the vehicle to</param>
        /// <param name="localJob">LocalJob entity to attach the jobcategory to</param>
        /// <returns>LocalJob Entity with attached jobcategory key</returns>
        private async Task<LocalJob> StoreJobCategory(Job job, LocalJob localJob)
        {
            if (job.Category == null)
                return localJob;

            var locCategory = new LocalJobCategory(job.Category);
            // The lists are serialized into the blob columns that GetCategory reads back; a null
            // list keeps the blob value as it is.
            locCategory.TasksBlobed = locCategory.Tasks!=null ? JsonConvert.SerializeObject(locCategory.Tasks) : locCategory.TasksBlobed;
            locCategory.AttachmentsBlobed = locCategory.Attachments!=null ? JsonConvert.SerializeObject(locCategory.Attachments) : locCategory.AttachmentsBlobed;
            await LocalJobCategoryRepository.Insert(locCategory);

            localJob.LocalJobCategoryId = locCategory.LocalKey;

            return localJob;
        }

        /// <summary>
        /// Stores the jobstatuses as part of a job structure
        /// </summary>
        /// <param name="job">Job object to store the vehicle to</param>
        /// <param name="localJob">LocalJob entity to attach the jobstatuses to</param>
        /// <returns>LocalJob Entity with attached jobstatuses</returns>
        private LocalJob StoreJobStatuses(Job job, LocalJob localJob)
        {
            // Without statuses, JobStatusesBlobed keeps the value set by the LocalJob constructor.
            if (job.JobStatuses == null)
                return localJob;

            var statuses = JsonConvert.SerializeObject(job.JobStatuses);
            localJob.JobStatusesBlobed = statuses;

            return localJob;
        }

        /// <summary>
        /// Stores the jobdeliveryaddress as part of a job structure
        /// </summary>
        /// <param name="job">Job object to store the vehicle to</param>
        /// <param name="localJob">LocalJob entity to attach the jobdeliveryaddress to</param>
        /// <returns>LocalJob Entity with attached jobdeliveryaddress key</returns>
        async private Task<LocalJob> StoreDeliveryAddress(Job job, LocalJob localJob)
        {
            if (job.DeliveryAddress == null)
                return localJob;

            var locDelAddr = new LocalJobDeliveryAddress(job.DeliveryAddress);
            await LocalJobDeliveryAddressRepository.Insert(locDelAddr);

            localJob.DeliveryAddressId = locDelAddr.LocalKey;

            return localJob;
        }

        /// <summary>
        /// Stores the units as part of a job structure of type dispatched or receipted
        /// </summary>
        /// <param name="job">Job object to store the vehicle to</param>
        /// <param name="localJob">LocalJob entity to attach the units to</param>
        /// <returns>LocalJob Entity with attached Unit keys</returns>
        async private Task<LocalJob> StoreUnits(Job job, LocalJob localJob)
        {
            // Both units go into the same table and are told apart only by which key field on the
            // job points to them.
            if (job.DispatchedUnit != null)
            {
                var locUnit = new LocalUnit(job.DispatchedUnit);
                await LocalUnitRepository.Insert(locUnit);

                localJob.DispatchedUnitId = locUnit.LocalKey;
            }

            if (job.ReceiptedUnit != null)
            {
                var locUnit = new LocalUnit(job.ReceiptedUnit);
                await LocalUnitRepository.Insert(locUnit);

                localJob.ReceiptedUnitId = locUnit.LocalKey;
            }

            return localJob;
        }

        /// <summary>
        /// Deletes the white job structure for the specified Object
        /// </summary>
        /// <param name="localJob">LocalJob Object to delete</param>
        async private Task DeleteJobStructure(LocalJob localJob, bool refreshAttachments = true)
        {
            // vehicle
            var vehicle = await LocalVehicleRepository.Get(localJob.LocalVehicleId);

            // A missing row is skipped, so a job with no vehicle or a stale key can still be
            // deleted.
            if (vehicle != null)
            {
                await LocalVehicleRepository.Delete(vehicle);
            }

            // JobCategory
            var category = await LocalJobCategoryRepository.Get(localJob.LocalJobCategoryId);

            if(category != null)
            {
                await LocalJobCategoryRepository.Delete(category);
            }

            // DispatchedUnit
            var disUnit = await LocalUnitRepository.Get(localJob.DispatchedUnitId);

            if (disUnit != null)
            {
                await LocalUnitRepository.Delete(disUnit);
            }

            // ReceiptedUnit
            var recUnit = await LocalUnitRepository.Get(localJob.ReceiptedUnitId);

            if (recUnit != null)
            {
                await LocalUnitRepository.Delete(recUnit);
            }

            // DeliveryAddress
            var delAddress = await LocalJobDeliveryAddressRepository.Get(localJob.DeliveryAddressId);

            if (delAddress != null)
            {
                await LocalJobDeliveryAddressRepository.Delete(delAddress);
            }

            // This is false when a job is stored again, so its attachments survive the refresh.
            if (!refreshAttachments)
                return;

            // Attachments
            var attachments = await LocalAttachmentRepository.AsQueryable().Where(s=>s.JobId==localJob.Id).ToListAsync();

            // Attachments are deleted one by one through the repository.
            foreach(var attachment in attachments)
            {
                await LocalAttachmentRepository.Delete(attachment);
            }
        }
    }
}
