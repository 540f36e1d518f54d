namespace Scope.MLog.Installer.Core.Models.Enum
{
    /// <summary>
    /// Side of the vehicle a unit is fitted on; 0 means nothing chosen.
    /// </summary>
    public enum InstallationSide
    {
        NotSelected = 0,
        Left = 1,
        Center = 2,
        Right = 3
    }
}
