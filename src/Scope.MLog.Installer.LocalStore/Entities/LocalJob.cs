using System.Collections.Generic;
using Newtonsoft.Json;
using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A job stored on the device. Related rows are referenced by their local keys and the
    /// statuses are kept as JSON; the object members are filled by the service, not stored.
    /// </summary>
    public class LocalJob : Job
    {
        public LocalJob()
        {
        }

        public LocalJob(Job job)
        {
            job.CopyTo<Job>(this);
            JobStatusesBlobed = JsonConvert.SerializeObject(job.JobStatuses);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
        public int LocalVehicleId { get; set; }
        public int LocalJobCategoryId { get; set; }
        public int DeliveryAddressId { get; set; }
        public int DispatchedUnitId { get; set; }
        public int ReceiptedUnitId { get; set; }
        public string JobStatusesBlobed { get; set; }

        public LocalState LocalState { get; set; }
        public string SyncMessage { get; set; }

        // Values entered on the device while working the job.
        public string UnitNo { get; set; }
        public string AdditionalNotes { get; set; }
        public int? Odometer { get; set; }

        [Ignore]
        public new Vehicle Vehicle { get => base.Vehicle; set => base.Vehicle = value; }
        [Ignore]
        public new JobCategory Category { get => base.Category; set => base.Category = value; }
        [Ignore]
        public new JobDeliveryAddress DeliveryAddress { get => base.DeliveryAddress; set => base.DeliveryAddress = value; }
        [Ignore]
        public new Unit DispatchedUnit { get => base.DispatchedUnit; set => base.DispatchedUnit = value; }
        [Ignore]
        public new Unit ReceiptedUnit { get => base.ReceiptedUnit; set => base.ReceiptedUnit = value; }
        [Ignore]
        public new ICollection<JobStatusModel> JobStatuses { get => base.JobStatuses; set => base.JobStatuses = value; }
    }
}
