/*
 * Describes a file attached to a job. JobAttachment builds the file's download address from JobId,
 * Id and AccessToken.
 */
using System;

namespace Scope.MLog.Installer.Core.Models
{
    public class Attachment
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public int FileId { get; set; }
        public string FileName { get; set; }
        public string MediaType { get; set; }
        public string Description { get; set; }
        public string Key { get; set; }
        public DateTime DateCreated { get; set; }
        public string AccessToken { get; set; }
    }
}
