/*
 * A job category, with its tasks and attachments listed as NameDescription entries.
 */
using System.Collections.Generic;

namespace Scope.MLog.Installer.Core.Models
{
    public class JobCategory
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<NameDescription> Tasks { get; set; }
        public List<NameDescription> Attachments { get; set; }
    }
}
