/*
 * A unit with its number and a type of BL218 or MR100, tied to a tenant by TenantId.
 */
using Scope.MLog.Installer.Core.Models.Enum;

namespace Scope.MLog.Installer.Core.Models
{
    public class DispatchUnit
    {
        public int Id { get; set; }
        public string UnitNo { get; set; }
        public UnitType Type { get; set; }
        public int TenantId { get; set; }
    }
}
