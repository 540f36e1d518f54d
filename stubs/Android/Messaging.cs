// Stands in for the Firebase.Messaging binding (the device's push client hands messages and tokens to the app's
// messaging service) and the WindowsAzure.Messaging binding (the notification hub keeps the registrations it is
// given, per device token, and writes them to standard output).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(string from, Notification notification = null, IDictionary<string, string> data = null) =>
            (From, this.notification, Data) = (from, notification, data ?? new Dictionary<string, string>());

        public string From { get; }
        public IDictionary<string, string> Data { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body, string icon = null, string sound = null) =>
                (Title, Body, Icon, Sound) = (title, body, icon, sound);

            public string Title { get; }
            public string Body { get; }
            public string Icon { get; }
            public string Sound { get; }
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }

        /// <summary>A message arrives: the service the manifest names for MESSAGING_EVENT gets it on a worker thread.</summary>
        public static Task DeliverMessage(RemoteMessage message) => Deliver(service => service.OnMessageReceived(message));

        /// <summary>Firebase gives the device a new token.</summary>
        public static Task DeliverNewToken(string token) => Deliver(service => service.OnNewToken(token));

        static Task Deliver(Action<FirebaseMessagingService> call) => Task.Run(() =>
        {
            var type = (Application.Code ?? throw new InvalidOperationException("No app has started."))
                .GetType(Manifest.ServiceFor("com.google.firebase.MESSAGING_EVENT"), true);
            call((FirebaseMessagingService)Activator.CreateInstance(type));
        });
    }
}

namespace WindowsAzure.Messaging
{
    public class Registration
    {
        internal Registration(string pnsHandle, string[] tags) => (PNSHandle, Tags) = (pnsHandle, tags);
        public string PNSHandle { get; }
        public IReadOnlyList<string> Tags { get; }
    }

    public sealed class TemplateRegistration : Registration
    {
        internal TemplateRegistration(string pnsHandle, string name, string body, string[] tags) : base(pnsHandle, tags) =>
            (TemplateName, BodyTemplate) = (name, body);

        public string TemplateName { get; }
        public string BodyTemplate { get; }
    }

    /// <summary>
    /// A client of the hub. The hub keeps each device token's registrations (the native one, and a template one per
    /// name); the client remembers its device's token in the app's preferences, as the hub library does.
    /// </summary>
    public sealed class NotificationHub : Java.Lang.Object
    {
        static readonly Dictionary<string, List<Registration>> hub = new Dictionary<string, List<Registration>>();
        readonly string name;
        public NotificationHub(string notificationHubPath, string connectionString, Android.Content.Context context) => name = notificationHubPath;

        /// <summary>What the hub holds for a device token: its native registration and its templates.</summary>
        public static IReadOnlyList<Registration> RegistrationsOf(string pnsHandle)
        {
            lock (hub) return hub.TryGetValue(pnsHandle, out var kept) ? kept.ToList() : new List<Registration>();
        }

        string Handle
        {
            get => Xamarin.Essentials.Preferences.Get($"NotificationHub|{name}|handle", null);
            set => Xamarin.Essentials.Preferences.Set($"NotificationHub|{name}|handle", value);
        }

        public Registration Register(string pnsHandle, params string[] tags) =>
            Keep(new Registration(pnsHandle, tags), "native", r => !(r is TemplateRegistration));

        public TemplateRegistration RegisterTemplate(string pnsHandle, string templateName, string template, params string[] tags) =>
            Keep(new TemplateRegistration(pnsHandle, templateName, template, tags), templateName, r => (r as TemplateRegistration)?.TemplateName == templateName);

        public void Unregister() => Drop("native", r => !(r is TemplateRegistration));
        public void UnregisterTemplate(string templateName) => Drop(templateName, r => (r as TemplateRegistration)?.TemplateName == templateName);

        T Keep<T>(T registration, string what, Predicate<Registration> replaced) where T : Registration
        {
            Handle = registration.PNSHandle;
            lock (hub)
            {
                if (!hub.TryGetValue(registration.PNSHandle, out var kept)) hub[registration.PNSHandle] = kept = new List<Registration>();
                kept.RemoveAll(replaced);
                kept.Add(registration);
            }
            Console.WriteLine($"[hub {name}] register {what} {registration.PNSHandle} tags {string.Join(",", registration.Tags)}");
            return registration;
        }

        void Drop(string what, Predicate<Registration> match)
        {
            var handle = Handle;
            if (handle == null) return;
            lock (hub) hub.GetValueOrDefault(handle)?.RemoveAll(match);
            Console.WriteLine($"[hub {name}] unregister {what} {handle}");
        }
    }
}
