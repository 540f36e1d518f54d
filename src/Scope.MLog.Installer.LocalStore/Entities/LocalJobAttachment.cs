using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A job attachment stored on the device; one added offline has its file at LocalPath.
    /// </summary>
    public class LocalJobAttachment : Attachment
    {
        public LocalJobAttachment()
        {
        }

        public LocalJobAttachment(Attachment attachment)
        {
            attachment.CopyTo<Attachment>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
        public string LocalPath { get; set; }
        public LocalState LocalState { get; set; }
        public string SyncMessage { get; set; }
    }
}
