/*
 * A unit with its number, its type of BL218 or MR100 and its tenant, plus where and on which side
 * it is fitted.
 */
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class Unit
    {
        public int Id { get; set; }
        public string UnitNo { get; set; }
        public UnitType Type { get; set; }
        public int TenantId { get; set; }
        /// <summary>
        /// Both fitting values default to NotSelected (0).
        /// </summary>
        public InstallationPlace InstallationPlace { get; set; }
        public InstallationSide InstallationSide { get; set; }
    }
}
