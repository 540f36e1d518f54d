/*
 * Shows a message as a toast, in long or short form.
 */
namespace Scope.MLog.Installer.Forms.Services.Notification
{
    public interface IToastMessageService
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
