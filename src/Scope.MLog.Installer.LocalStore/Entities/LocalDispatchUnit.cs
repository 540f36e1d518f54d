using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A unit available for dispatch, kept for offline validation.
    /// </summary>
    public class LocalDispatchUnit : DispatchUnit
    {
        public LocalDispatchUnit()
        {
        }

        public LocalDispatchUnit(DispatchUnit unit)
        {
            unit.CopyTo<DispatchUnit>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
    }
}
