/*
 * Whether a unit is online, when it connected and when that status was last updated.
 */
using System;

namespace Scope.MLog.Installer.Core.Models
{
    public class MProfilerUnitConnection
    {
        public string UnitId { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>
        /// Both times are nullable and are null when not known.
        /// </summary>
        public DateTime? ConnectedOn { get; set; }
        public DateTime? ConnectedStatusUpdatedOn { get; set; }
    }
}
