/*
 * Registers the Android device with an Azure Notification Hub for push notifications, and removes
 * that registration. Each operation builds a new hub client from the fixed hub name and connection
 * constants and gets the template list from the injected tag service. It then runs the blocking
 * hub calls on a thread-pool task. Registration registers the token, then each template against
 * the returned handle with its related tags. Any exception is reported to App Center and
 * swallowed, so the returned task still completes normally.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.Notification;
using System;
using System.Linq;
using System.Threading.Tasks;
using WindowsAzure.Messaging;

namespace Scope.MLog.Installer.Droid.Services
{
    public class PushNotificationService : IPushNotificationService
    {
        private const string NotificationHubName = "NH-MLogMobile-Staging";
        private const string ConnectionString = "Endpoint=sb://notification-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<shared-access-key>";

        private readonly INotificationTagService notificationTagService;
        public PushNotificationService(INotificationTagService notificationTagService)
        {
            this.notificationTagService = notificationTagService;
        }
        public async Task RegisterToNotifications(string token)
        {
            try
            {
                NotificationHub hub;
                var templates = notificationTagService.GetTemplates();
                hub = new NotificationHub(NotificationHubName, ConnectionString, Android.App.Application.Context);

                await Task.Run(() =>
                {
                    // Each template is registered against the handle returned by this
                    // registration, not against the raw token.
                    var hubRegistration = hub.Register(token);
                    var pnsHandle = hubRegistration.PNSHandle;

                    foreach (var template in templates)
                    {
                        hub.RegisterTemplate(pnsHandle, template.Name, template.Body, template.RelatedTags.ToArray());
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task UnregisterFromNotifications(string token = null)
        {
            try
            {
                var hub = new NotificationHub(NotificationHubName, ConnectionString, Android.App.Application.Context);
                var templates = notificationTagService.GetTemplates();

                await Task.Run(() =>
                {
                    hub.Unregister();

                    // Templates are removed by name only, so these names must match the ones used
                    // when registering.
                    foreach (var template in templates)
                    {
                        hub.UnregisterTemplate(template.Name);
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
