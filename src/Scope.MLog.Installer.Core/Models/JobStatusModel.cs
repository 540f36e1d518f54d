/*
 * One entry of a job's status history: a status and its creation time.
 */
using System;
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class JobStatusModel
    {
        public JobStatus Status { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
