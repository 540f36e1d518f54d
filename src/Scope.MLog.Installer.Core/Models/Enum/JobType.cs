/*
 * Kinds of job; their display text is looked up in AppResources by name.
 */
namespace Scope.MLog.Installer.Core.Models.Enum
{
    public enum JobType
    {
        Installer = 0,
        Dispatch = 1,
        Removal_INS_BL218_MR100 = 2,
        ServiceProvider = 3
    }
}
