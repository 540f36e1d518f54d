/*
 * Receives Firebase Cloud Messaging pushes and turns each one into a local notification plus a
 * short toast through the app's shared notification and toast services. A message with a
 * notification part passes on its title, body, icon and sound. A data-only message is shown with a
 * fixed title and the first value of its data map. New registration tokens are written to secure
 * storage.
 */
using Android.App;

using Android.Util;
using Firebase.Messaging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.Notification;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Droid.Services
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class MLogFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = "MLogFirebaseMessagingService";
        // Both services are resolved from the app container when Android creates this service
        // instance, so the container must be set up before any push arrives.
        private readonly INotificationService notificationService = App.Resolve<INotificationService>();
        private readonly IToastMessageService toastMessageService = App.Resolve<IToastMessageService>();

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            var notification = message.GetNotification();
            // A message with a notification part is handled here, and the data branch below is
            // skipped.
            if (notification is RemoteMessage.Notification)
            {
                Log.Debug(TAG, "Notification Message Body: " + notification.Body);
                SendNotification(notification);
                return;
            }

            SendNotification(message.Data.Values.First());
        }

        private void SendNotification(string messageBody)
        {
            var notificationParams = new Forms.Models.NotificationParams()
            {
                Title = "MLog message",
                Context = this,
                Text = messageBody
            };

            notificationService.Notify(notificationParams);
            toastMessageService.ShortAlert(messageBody);
        }

        private void SendNotification(RemoteMessage.Notification notification)
        {
            var notificationParams = new Forms.Models.NotificationParams()
            {
                Title = notification.Title,
                Context = this,
                Text = notification.Body,
                Icon = notification.Icon,
                Sound = notification.Sound
            };

            notificationService.Notify(notificationParams);
            toastMessageService.ShortAlert(notification.Body);
        }

        public override void OnNewToken(string token)
        {
            // The write runs on a background task that is not awaited, so this method returns
            // before the token is stored under device_token.
            Task.Run(async () =>
            {
                await SecureStorage.SetAsync("device_token", token);
            });
        }
    }
}
