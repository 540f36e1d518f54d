namespace Scope.MLog.Installer.Core.Models.Enum
{
    /// <summary>
    /// Where a unit is fitted in the vehicle; 0 means nothing chosen.
    /// </summary>
    public enum InstallationPlace
    {
        NotSelected = 0,
        Dashboard = 1,
        Fusebox = 2,
        Trunk = 3,
        EngineCompartment = 4,
        UnderSeat = 5
    }
}
