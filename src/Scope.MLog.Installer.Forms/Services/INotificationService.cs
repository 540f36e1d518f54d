/*
 * Single-method contract that delivers a notification described by a NotificationParams object.
 */
using Scope.MLog.Installer.Forms.Models;

namespace Scope.MLog.Installer.Forms.Services
{
    public interface INotificationService
    {
        void Notify(NotificationParams notificationParams);
    }
}
