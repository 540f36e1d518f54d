/*
 * Push notification registration by token; the unregister token is optional and defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace Scope.MLog.Installer.Forms.Services.Notification
{
    public interface IPushNotificationService
    {
        Task RegisterToNotifications(String token);
        Task UnregisterFromNotifications(String token = null);
    }
}
