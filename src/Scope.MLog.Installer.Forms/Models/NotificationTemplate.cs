/*
 * Named template with an optional body and an optional list of related tags.
 */
using System.Collections.Generic;

namespace Scope.MLog.Installer.Forms.Models
{
    public class NotificationTemplate
    {
        public string? Name { get; set; }
        public string? Body { get; set; }
        public IList<string>? RelatedTags { get; set; }
    }
}
