/*
 * Kind of tenant, held by User in its TenantType property.
 */
namespace Scope.MLog.Installer.Core.Models.Enum
{
    public enum TenantType
    {
        Admin = 0,
        CoAdmin = 1,
        Customer = 2
    }
}
