// Stands in for the Android SDK (Android.App, Content, OS, Views, Widget, Graphics, Media, Net, Speech.Tts, Util,
// Runtime) and the AndroidX.Core.App and AndroidX.Fragment.App bindings: the members the Droid project calls. What a
// phone would show (notifications, toasts, speech) is written to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Media;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity() => Application.Code ??= GetType().Assembly;
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        internal void PerformCreate(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }

    public class Service : Context { }

    public class Application : Context
    {
        static Application context;

        // The app's code: the assembly of the first activity made.
        internal static Assembly Code;
        public static Context Context => context ??= new Application();
    }

    /// <summary>Starts activities as the device does, for tests and the phone stand-in.</summary>
    public class Instrumentation
    {
        /// <summary>Makes the intent's activity and runs its OnCreate on the main thread, then waits until the app is idle.</summary>
        public Activity StartActivitySync(Intent intent)
        {
            // The app's personal folder is its files folder on the device; .NET on Linux finds it by this variable.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Xamarin.Essentials.FileSystem.AppDataDirectory);
            var activity = MainThreadDispatcher.InvokeAsync(() =>
            {
                var created = (Activity)Activator.CreateInstance(intent.Component);
                created.PerformCreate(null);
                return created;
            }).GetAwaiter().GetResult();
            MainThreadDispatcher.WaitIdleAsync().GetAwaiter().GetResult();
            return activity;
        }
    }

    // The app's AndroidManifest.xml, beside the program.
    static class Manifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static XElement root;
        static XElement Root => root ??= XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        public static string Package => (string)Root.Attribute("package");

        // The class of the service whose intent filter takes action.
        public static string ServiceFor(string action) => (string)Root.Descendants("service")
            .First(s => s.Descendants("action").Any(a => (string)a.Attribute(android + "name") == action)).Attribute(android + "name");
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    public enum NotificationImportance { Default = 3 }
    public enum NotificationPriority { High = 1 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        /// <summary>
        /// Arguments are ignored and the intent it returns launches nothing, unlike Android, whose
        /// PendingIntent later starts the given activity.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent();
    }

    public sealed class Notification : Java.Lang.Object { internal string ChannelId, Title, Text; }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        internal Android.Net.Uri Sound;
        /// <summary>
        /// The name and importance are dropped here, while Android keeps both and shows the name in
        /// the app's notification settings.
        /// </summary>
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance) => Id = id;
        public string Id { get; }
        public string Description { get; set; }
        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes) => Sound = sound;
    }

    /// <summary>The device's notification shade: a posted notification is written to standard output.</summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Device = new NotificationManager();
        public IList<NotificationChannel> NotificationChannels { get; } = new List<NotificationChannel>();
        public static NotificationManager FromContext(Context context) => Device;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (NotificationChannels)
            {
                if (NotificationChannels.All(c => c.Id != channel.Id)) NotificationChannels.Add(channel);
            }
        }

        // As from Android 8, a notification on a channel never created is not shown.
        public void Notify(int id, Notification notification)
        {
            var channel = NotificationChannels.FirstOrDefault(c => c.Id == notification.ChannelId);
            if (channel == null) Android.Util.Log.Error("NotificationService", $"No Channel found for {notification.ChannelId}");
            else Console.WriteLine($"[notification {id}] {notification.Title}: {notification.Text}{(channel.Sound == null ? "" : $" (sound {channel.Sound})")}");
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";
        public string PackageName => Manifest.Package;
        public Resources Resources => Resources.App;

        /// <summary>
        /// Only the notification and layout inflater services exist here, and any other name gives
        /// null, where Android returns the matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            NotificationService => NotificationManager.Device,
            LayoutInflaterService => new Android.Views.LayoutInflater(this),
            _ => null
        };
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context packageContext, Type type) => Component = type;
        internal Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800 }
}

namespace Android.Content.Res
{
    /// <summary>The app's resources: ids from its Resource class, files under Resources/ beside the program.</summary>
    public sealed class Resources
    {
        internal static readonly Resources App = new Resources();

        static Type Designer => Application.Code?.GetTypes().First(t => t.Name == "Resource" && !t.IsNested)
            ?? throw new InvalidOperationException("No app has started.");

        // The type (layout, id, drawable) and name of a resource id.
        internal static (string Type, string Name) Entry(int id)
        {
            foreach (var type in Designer.GetNestedTypes())
            {
                var field = type.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
                if (field != null) return (type.Name.ToLowerInvariant(), field.Name);
            }
            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        internal static int Id(string type, string name) =>
            (int)(Designer.GetNestedTypes().First(t => t.Name.Equals(type, StringComparison.OrdinalIgnoreCase)).GetField(name)?.GetRawConstantValue()
                ?? throw new NotFoundException($"{type}/{name}"));

        internal static string File(int id, string extension)
        {
            var (type, name) = Entry(id);
            return System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", type, name + extension);
        }

        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }
    public enum BuildVersionCodes { O = 26, Q = 29 }

    public static class Build
    {
        /// <summary>
        /// Always API level 29 here, whatever the machine, where Android reports the device's own
        /// level.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        /// <summary>A public folder of the device's shared storage (storage/ in the device folder).</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(Xamarin.Essentials.DeviceStorage.Folder, "storage", type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        internal readonly List<View> Children = new List<View>();
        public View(Context context) => Context = context;
        public Context Context { get; }
        public int Id { get; set; }

        public T FindViewById<T>(int id) where T : View =>
            Id == id ? this as T : Children.Select(c => c.FindViewById<T>(id)).FirstOrDefault(v => v != null);
    }

    public class ViewGroup : View { public ViewGroup(Context context) : base(context) { } }

    public sealed class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        internal LayoutInflater(Context context) => this.context = context;

        /// <summary>Builds the views the layout's XML names: TextViews with their ids and texts, others as plain views.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var view = Build(XDocument.Load(Resources.File(resource, ".xml")).Root);
            if (root == null) return view;
            root.Children.Add(view);
            return root;
        }

        View Build(XElement element)
        {
            var view = element.Name.LocalName == "TextView" ? new Android.Widget.TextView(context) { Text = (string)element.Attribute(android + "text") }
                : element.HasElements ? new ViewGroup(context) : new View(context);
            var id = (string)element.Attribute(android + "id");
            if (id != null) view.Id = Resources.Id("id", id.Substring(id.IndexOf('/') + 1));
            view.Children.AddRange(element.Elements().Select(Build));
            return view;
        }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast is written to standard output; as on Android it must be shown from the main thread.</summary>
    public sealed class Toast : Java.Lang.Object
    {
        string text;
        ToastLength duration;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text, duration = duration };

        public void Show()
        {
            if (!MainThreadDispatcher.IsMainThread) throw new InvalidOperationException("Can't toast on a thread that has not called Looper.prepare()");
            Console.WriteLine($"[toast {duration.ToString().ToLowerInvariant()}] {text}");
        }
    }
}

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object { }

    public static class BitmapFactory
    {
        // A drawable that is no bitmap (a shape in XML) decodes to null, as on Android.
        public static Bitmap DecodeResource(Resources res, int id) => File.Exists(Resources.File(id, ".png")) ? new Bitmap() : null;
    }
}

namespace Android.Media
{
    public enum AudioContentType { Sonification = 4 }
    public enum AudioUsageKind { Notification = 5 }

    public sealed class AudioAttributes : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Both setters ignore their values, so the built attributes carry nothing, unlike
            /// Android's builder, which records them.
            /// </summary>
            public Builder SetContentType(AudioContentType contentType) => this;
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    public static class MediaScannerConnection
    {
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, Java.Lang.Object callback)
        {
            // Only prints each file: nothing is added to a media index and the callback is never
            // called, whereas Android scans the files and reports to the callback.
            for (var i = 0; i < paths.Length; i++) Console.WriteLine($"[media] scanned {System.IO.Path.GetFileName(paths[i])} as {mimeTypes?[i]}");
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        string text;

        public static Uri Parse(string uriString) => new Uri { text = uriString };
        public override string ToString() => text;
    }
}

namespace Android.Util
{
    // Logcat: written to trace listeners, not to the screen.
    public static class Log
    {
        public static void Debug(string tag, string msg) => System.Diagnostics.Trace.WriteLine($"D/{tag}: {msg}");
        public static void Info(string tag, string msg) => System.Diagnostics.Trace.WriteLine($"I/{tag}: {msg}");
        public static void Error(string tag, string msg) => System.Diagnostics.Trace.WriteLine($"E/{tag}: {msg}");
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        // Only library resource ids would need updating; the app's ids are final.
        public static void UpdateIdValues() { }
    }
}

namespace Android.Speech.Tts
{
    public enum OperationResult { Error = -1, Success = 0 }

    public sealed class Voice : Java.Lang.Object
    {
        internal Voice(Java.Util.Locale locale, params string[] features) => (Locale, Features) = (locale, features);
        public Java.Util.Locale Locale { get; }
        public ICollection<string> Features { get; }
    }

    /// <summary>The device's speech engine: the locales of Xamarin.Essentials' TextToSpeech installed, Spanish not yet.</summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public TextToSpeech(Context context, IOnInitListener listener, string engine)
        {
            // The engine argument is ignored and the voices come from Xamarin.Essentials, whereas
            // Android binds the named engine, or the default one for null.
            Voices = Xamarin.Essentials.TextToSpeech.GetLocalesAsync().Result.Select(l => new Voice(new Java.Util.Locale(l.Language, l.Country)))
                .Append(new Voice(new Java.Util.Locale("es", "ES"), "notInstalled")).ToList();
            // The engine binds later and reports on the main thread.
            MainThreadDispatcher.Post(() => listener.OnInit(OperationResult.Success));
        }

        public ICollection<Voice> Voices { get; }
        public void SetLanguage(Java.Util.Locale locale) => Console.WriteLine($"[tts] language {locale}");

        /// <summary>Unbinds the engine.</summary>
        public void Shutdown() => Console.WriteLine("[tts] shut down");

        public void SetVoice(Voice voice) =>
            Console.WriteLine($"[tts] voice {voice.Locale}{(voice.Features.Contains("notInstalled") ? ", downloading its data" : "")}");

        public interface IOnInitListener { void OnInit(OperationResult status); }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity { }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Style : Java.Lang.Object { }
        /// <summary>
        /// The text is dropped, so the printed notification carries only its content text, not the
        /// expanded text Android would show.
        /// </summary>
        public sealed class BigTextStyle : Style { public BigTextStyle BigText(string text) => this; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) => notification.ChannelId = channelId;
            public Builder SetContentTitle(string title) => Set(() => notification.Title = title);
            public Builder SetContentText(string text) => Set(() => notification.Text = text);
            // The icon must be one of the app's resources.
            public Builder SetSmallIcon(int icon) => Set(() => Resources.Entry(icon));
            /// <summary>
            /// This and the setters below ignore their arguments, unlike Android's builder, which
            /// stores priority, auto cancel, timestamp, defaults, tap intent, style and large icon
            /// on the notification.
            /// </summary>
            public Builder SetPriority(int priority) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Builder SetStyle(Style style) => this;
            public Builder SetLargeIcon(Bitmap icon) => this;
            /// <summary>
            /// Returns the same notification object on every call, where Android builds a new one
            /// each time.
            /// </summary>
            public Notification Build() => notification;

            Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }
}
