namespace Scope.MLog.Installer.Core.Models
{
    /// <summary>
    /// A server answer that carries a single count.
    /// </summary>
    public class ValueResponse<T>
    {
        public int count { get; set; }
    }
}
