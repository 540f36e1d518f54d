/*
 * Names an attachment of a job and the description to set for it.
 */
namespace Scope.MLog.Installer.Core.Models
{
    public class AttachmentPutModel
    {
        public int JobId { get; set; }
        public int AttachmentId { get; set; }
        public string Description { get; set; }
    }
}
