/*
 * Device-stored delivery address of a job, filled by a shallow copy of the model's settable
 * properties; sqlite-net numbers LocalKey on insert.
 */
using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// The delivery address of a stored job.
    /// </summary>
    public class LocalJobDeliveryAddress : JobDeliveryAddress
    {
        public LocalJobDeliveryAddress()
        {
        }

        public LocalJobDeliveryAddress(JobDeliveryAddress address)
        {
            address.CopyTo<JobDeliveryAddress>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
    }
}
