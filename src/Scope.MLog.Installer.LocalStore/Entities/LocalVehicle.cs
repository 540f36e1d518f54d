/*
 * Device-stored vehicle of a job, filled by a shallow copy of the model's settable properties;
 * sqlite-net numbers LocalKey on insert.
 */
using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A vehicle of a stored job.
    /// </summary>
    public class LocalVehicle : Vehicle
    {
        public LocalVehicle()
        {
        }

        public LocalVehicle(Vehicle vehicle)
        {
            vehicle.CopyTo<Vehicle>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
    }
}
