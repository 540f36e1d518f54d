/*
 * Mutable set of optional notification fields where Context may hold any object and every property
 * starts null.
 */
namespace Scope.MLog.Installer.Forms.Models
{
    public class NotificationParams
    {
        public NotificationParams() { }

        public string? Title { get; set; }
        public string? Text { get; set; }
        public string? Icon { get; set; }
        public string? Sound { get; set; }
        public object? Context { get; set; }
    }
}
