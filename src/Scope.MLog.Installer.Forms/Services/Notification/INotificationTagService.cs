/*
 * Returns a list of NotificationTemplate objects from a method that takes no input.
 */
using System.Collections.Generic;
using Scope.MLog.Installer.Forms.Models;

namespace Scope.MLog.Installer.Forms.Services.Notification
{
    public interface INotificationTagService
    {
        IList<NotificationTemplate> GetTemplates();
    }
}
