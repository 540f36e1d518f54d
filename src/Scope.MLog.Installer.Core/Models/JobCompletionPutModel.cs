/*
 * Values sent when a job is completed: the unit number, a note, where the unit is fitted and the
 * odometer reading.
 */
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class JobCompletionPutModel
    {
        public string UnitNo { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Null when no reading is given.
        /// </summary>
        public int? Odometer { get; set; }
        public InstallationPlace InstallationPlace { get; set; }
        public InstallationSide InstallationSide { get; set; }
    }
}
