using System.Collections.Generic;
using Scope.MLog.Installer.Core.Models;
using SQLite;

namespace Scope.MLog.Installer.LocalStore.Entities
{
    /// <summary>
    /// A job category stored on the device; its lists are kept as JSON in the blob columns.
    /// </summary>
    public class LocalJobCategory : JobCategory
    {
        public LocalJobCategory()
        {
        }

        public LocalJobCategory(JobCategory category)
        {
            category.CopyTo<JobCategory>(this);
        }

        [PrimaryKey, AutoIncrement]
        public int LocalKey { get; set; }
        public string TasksBlobed { get; set; }
        public string AttachmentsBlobed { get; set; }

        [Ignore]
        public new List<NameDescription> Tasks { get => base.Tasks; set => base.Tasks = value; }
        [Ignore]
        public new List<NameDescription> Attachments { get => base.Attachments; set => base.Attachments = value; }
    }
}
