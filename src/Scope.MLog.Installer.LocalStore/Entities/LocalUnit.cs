using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A dispatched or receipted unit of a stored job.
    /// </summary>
    public class LocalUnit : Unit
    {
        public LocalUnit()
        {
        }

        public LocalUnit(Unit unit)
        {
            unit.CopyTo<Unit>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
    }
}
