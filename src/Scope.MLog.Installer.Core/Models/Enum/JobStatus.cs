/*
 * States of a job. JobStatusToColorConverter colours them, and the text converters name them
 * through AppResources.
 */
namespace Scope.MLog.Installer.Core.Models.Enum
{
    public enum JobStatus
    {
        Draft = 0,
        Committed = 1,
        Confirmed = 2,
        InProgress = 3,
        OnHold = 4,
        AvailableAgain = 5,
        Completed = 6,
        Verified = 7,
        Invalid = 8,
        Error = 9
    }
}
