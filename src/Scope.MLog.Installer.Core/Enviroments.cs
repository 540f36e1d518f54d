namespace Scope.MLog.Installer.Core
{
    /// <summary>
    /// The server environments a user can sign in to; the username's suffix picks one.
    /// </summary>
    public enum Enviroments
    {
        Live = 0,
        Dev = 1,
        Development = Dev,
        Test = 2,
        Temp = 3
    }
}
