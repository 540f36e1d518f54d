/*
 * A job with its status, type and schedule, its vehicle, category and delivery address, the unit
 * dispatched and the unit receipted, and its history of statuses.
 */
using System;
using System.Collections.Generic;
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class Job
    {
        public int Id { get; set; }
        public string JobNo { get; set; }
        public string TrackingNo { get; set; }
        public int TenantId { get; set; }
        public JobStatus Status { get; set; }
        public JobType Type { get; set; }
        public UnitType UnitType { get; set; }
        /// <summary>
        /// Null when no date is set; the same holds for DateDue.
        /// </summary>
        public DateTime? DateScheduled { get; set; }
        public DateTime? DateDue { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Stays NotSelected (0) until a place is chosen; the side works the same way.
        /// </summary>
        public InstallationPlace InstallationPlace { get; set; }
        public InstallationSide InstallationSide { get; set; }
        public Vehicle Vehicle { get; set; }
        public JobCategory Category { get; set; }
        public JobDeliveryAddress DeliveryAddress { get; set; }
        public Unit DispatchedUnit { get; set; }
        public Unit ReceiptedUnit { get; set; }
        /// <summary>
        /// Each entry pairs a status with its DateCreated.
        /// </summary>
        public ICollection<JobStatusModel> JobStatuses { get; set; }
    }
}
