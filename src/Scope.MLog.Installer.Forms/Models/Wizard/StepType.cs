/*
 * Nine wizard steps; declaration order gives underlying values from 0 (JobDetails) to 8
 * (Completion).
 */
namespace Scope.MLog.Installer.Forms.Models.Wizard
{
    public enum StepType
    {
        JobDetails,
        LocateVehicle,
        UnitReceipt,
        InstallationPlacement,
        UnitDispatch,
        MProfilerStatus,
        Diagnostics,
        Attachments,
        Completion
    }
}
