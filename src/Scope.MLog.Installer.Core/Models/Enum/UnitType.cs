/*
 * The two unit models that a Unit, DispatchUnit or Job can be of.
 */
namespace Scope.MLog.Installer.Core.Models.Enum
{
    public enum UnitType
    {
        BL218 = 0,
        MR100 = 1
    }
}
