/*
 * Shows local notifications built from NotificationParams and manages the Android notification
 * channels they post to. The constructor ensures the default channel exists. Each Notify call
 * picks a channel per sound, creating it on first use, then builds a high-priority,
 * auto-cancelling notification with expandable text and an optional large icon that reopens
 * MainActivity when tapped. The manager field is set only inside CreateNotificationChannel, so
 * channel lookups find nothing until a channel has been created once.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using AndroidX.Core.App;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services;
using System.Linq;
using static Android.OS.Build;

namespace Scope.MLog.Installer.Droid.Services
{
    /// <inheritdoc />
    public class NotificationService : INotificationService
    {
        private NotificationManager manager;

        private const string CHANNEL_ID = "mlog_installer_app";
        private const string CHANNEL_NAME = "MLog Installer";
        private const string CHANNEL_DESC = "MLog Installer channel for notifications";

        public NotificationService()
        {
            // The manager field is still null here, so the check is false and the default channel
            // is always created on construction.
            if (!ChannelInitialized(CHANNEL_ID))
            {
                this.CreateNotificationChannel(CHANNEL_ID, CHANNEL_NAME, CHANNEL_DESC);
            }
        }

        /// <inheritdoc/>
        public void Notify(NotificationParams notificationParams)
        {
            // Without a context in the parameters, the notification is built against the running
            // MainActivity.
            var context = notificationParams.Context != null ? (Context)notificationParams.Context : MainActivity.Instance;

            var intent = new Intent(context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);

            // The pending intent uses request code 0 and OneShot, so it can be used once to bring
            // MainActivity back, and ClearTop drops activities above it.
            var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.OneShot);

            // Each sound gets its own channel because a channel's sound is fixed when the channel
            // is created. Sound "chime" maps to mlog_installer_app_chime, and no sound maps to the
            // default channel.
            string channelId = string.IsNullOrEmpty(notificationParams.Sound) ? CHANNEL_ID : $"{CHANNEL_ID}_{notificationParams.Sound}";

            if (!ChannelInitialized(channelId))
            {
                this.CreateNotificationChannel(channelId, CHANNEL_NAME, CHANNEL_DESC, notificationParams.Sound);
            }

            var notificationBuilder = new NotificationCompat.Builder(context, channelId)
                .SetContentTitle(notificationParams.Title)
                .SetSmallIcon(Resource.Drawable.notification_icon)
                .SetContentText(notificationParams.Text)
                .SetPriority((int)NotificationPriority.High)
                .SetAutoCancel(true)
                .SetShowWhen(false)
                .SetDefaults(0)
                .SetContentIntent(pendingIntent);

            SetBigText(notificationBuilder, notificationParams.Text);
            SetLargeIcon(ref notificationBuilder, notificationParams.Icon);

            var manager = NotificationManager.FromContext(context);
            // Every notification is posted with id 0, so a new one replaces any still shown. This
            // local manager is separate from the field of the same name.
            manager.Notify(0, notificationBuilder.Build());
        }

        private void SetBigText(NotificationCompat.Builder builder, string longTextMessage)
        {
            var bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(longTextMessage);
            builder.SetStyle(bigTextStyle);
        }

        private void CreateNotificationChannel(string channelId = CHANNEL_ID,
                                               string channelName = CHANNEL_NAME,
                                               string channelDesc = CHANNEL_DESC,
                                               string sound = "")
        {
            manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Context.NotificationService);

            // Channels exist only from API 26. On older versions this only fetches the manager,
            // and because ChannelInitialized then stays false, it runs again on every Notify.
            if (VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                var name = new Java.Lang.String(channelName);
                var channel = new NotificationChannel(channelId, name, Android.App.NotificationImportance.Default)
                {
                    Description = channelDesc
                };

                if (!string.IsNullOrEmpty(sound))
                {
                    SetSound(channel, sound);
                }

                manager.CreateNotificationChannel(channel);
            }
        }

        private bool ChannelInitialized(string channelId = CHANNEL_ID)
        {
            // Before API 26 there are no channels to look up.
            return manager != null && VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && manager.NotificationChannels.Any(s => s.Id == channelId);
        }

        private void SetLargeIcon(ref NotificationCompat.Builder notificationBuilder, string icon)
        {
            if (string.IsNullOrEmpty(icon))
            {
                return;
            }

            // The icon name must match a field of Resource.Drawable exactly; an unknown name adds
            // no large icon, as an empty one does.
            var field = typeof(Resource.Drawable).GetField(icon);
            if (field == null)
            {
                return;
            }

            // Drawable ids are public constants, so reading the field with no instance yields the
            // id; for example, "marker_green" gives Resource.Drawable.marker_green.
            int resourceId = (int)field.GetValue(null);
            var largeIcon = BitmapFactory.DecodeResource(MainActivity.Instance.Resources, resourceId);
            notificationBuilder.SetLargeIcon(largeIcon);
        }

        private void SetSound(NotificationChannel channel, string sound)
        {
            var soundAttributes = new AudioAttributes.Builder()
                                                     .SetContentType(AudioContentType.Sonification)
                                                     .SetUsage(AudioUsageKind.Notification)
                                                     .Build();

            var soundUri = Android.Net.Uri.Parse($"android.resource://{Android.App.Application.Context.PackageName}/raw/{sound}");
            channel.SetSound(soundUri, soundAttributes);
        }
    }
}
