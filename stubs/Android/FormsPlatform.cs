// Stands in for the Xamarin.Forms.Platform.Android binding (Forms.Init, FormsAppCompatActivity, renderers) and for
// the Android main thread it runs on. Headless: no view is drawn, but pages appear and exported renderers are made.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Context = global::Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Gives Xamarin.Forms this device: main thread, timers, sizes, system resources, exported renderers.</summary>
        public static void Init(Context activity, global::Android.OS.Bundle bundle)
        {
            if (IsInitialized) return;
            // Loaded first, so the dependency scan finds its XAML resource loader (merged dictionaries need it).
            _ = typeof(Xaml.Extensions).Assembly;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Essentials.MainThread.Dispatcher = MainThreadDispatcher.Post;
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        public bool IsInvokeRequired => !MainThreadDispatcher.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => MainThreadDispatcher.Post(action);
        public Ticker CreateTicker() => new MainThreadTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16, NamedSize.Caption => 12,
            NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => 14
        };
        // Nothing is measured: a native view asks for at most 100 x 40.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[uri] open {uri}");
        public void QuitApplication() => Console.WriteLine("[app] quit");
        public void StartTimer(TimeSpan interval, Func<bool> callback) => MainThreadDispatcher.StartTimer(interval, callback);
    }

    // The app's private store, where Forms caches images loaded from an address: a folder of the device's cache.
    sealed class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Essentials.FileSystem.CacheDirectory, "forms", path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    // Animation frames every 16 ms on the main thread while animations run.
    sealed class MainThreadTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() => timer = new Timer(_ => MainThreadDispatcher.Post(() => SendSignals(-1)), null, 0, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }

    // The app brings its own styles; the device adds none.
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The device's main thread: one dedicated thread with its own SynchronizationContext, so UI code's awaits resume
    /// on it. Tests and the phone stand-in act through it (as the user would, on the main thread) and wait on it.
    /// </summary>
    public static class MainThreadDispatcher
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        static int running, timers;
        static long ran;
        static MainThreadDispatcher() => thread.Start();
        public static bool IsMainThread => Thread.CurrentThread == thread;
        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs work on the main thread; the task ends with its result or its exception.</summary>
        public static Task<T> InvokeAsync<T>(Func<Task<T>> work)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { done.SetResult(await work()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static Task<T> InvokeAsync<T>(Func<T> work) => InvokeAsync(() => Task.FromResult(work()));
        public static Task InvokeAsync(Func<Task> work) => InvokeAsync(async () => { await work(); return true; });
        public static Task InvokeAsync(Action work) => InvokeAsync(() => { work(); return true; });

        /// <summary>
        /// Waits (off the main thread) until nothing is queued, running or waiting on a timer, and it stayed so for
        /// quiet (default 100 ms). False when timeout (default 10 s) passes first.
        /// </summary>
        public static async Task<bool> WaitIdleAsync(TimeSpan? quiet = null, TimeSpan? timeout = null)
        {
            if (IsMainThread) throw new InvalidOperationException("The main thread cannot wait for itself.");
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            long seen = -1;
            var since = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                var now = Interlocked.Read(ref ran);
                if (queue.Count > 0 || running != 0 || timers > 0 || now != seen) (seen, since) = (now, DateTime.UtcNow);
                else if (DateTime.UtcNow - since >= (quiet ?? TimeSpan.FromMilliseconds(100))) return true;
                await Task.Delay(10);
            }
            return false;
        }

        /// <summary>Checks condition on the main thread every 20 ms until it holds; false when timeout (default 10 s) passes first.</summary>
        public static async Task<bool> UntilAsync(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (!await InvokeAsync(condition))
            {
                if (DateTime.UtcNow >= end) return false;
                await Task.Delay(20);
            }
            return true;
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Interlocked.Increment(ref timers);
            Task.Delay(interval).ContinueWith(_ => Post(() =>
            {
                try { if (callback()) StartTimer(interval, callback); }
                finally { Interlocked.Decrement(ref timers); }
            }));
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = 1;
                // On a phone an uncaught exception ends the app; here it is reported and the loop goes on.
                try { action(); }
                catch (Exception e) { Console.Error.WriteLine($"[main] unhandled {e}"); }
                finally
                {
                    running = 0;
                    Interlocked.Increment(ref ran);
                }
            }
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThreadDispatcher.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) d(state); else InvokeAsync(() => d(state)).GetAwaiter().GetResult();
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => (OldElement, NewElement) = (oldElement, newElement);
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }
        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        /// <summary>The renderer made for element, or null when its type has no exported renderer.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out var renderer) ? renderer : null;

        // Makes a renderer for element and each element under it whose type has an exported one.
        internal static void Render(Element element, Context context)
        {
            if (element is VisualElement view && GetRenderer(view) == null
                && Registrar.Registered.GetHandlerTypeForObject(view) is Type type && typeof(IVisualElementRenderer).IsAssignableFrom(type))
            {
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                renderers.Add(view, renderer);
                renderer.SetElement(view);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray()) Render(child, context);
        }
    }

    /// <summary>The activity that hosts a Forms application (an AppCompatActivity in the binding).</summary>
    public class FormsAppCompatActivity : global::AndroidX.Fragment.App.FragmentActivity
    {
        Application application;
        Page shown;
        int modals;

        /// <summary>
        /// Makes application the current one and shows its main page as the platform does: the page appears, and each
        /// element with an exported renderer gets one, now and whenever one is added.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            application.DescendantAdded += (sender, e) => OnMain(() => Platform.Render(e.Element, this));
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) OnMain(Show);
            };
            Show();
        }

        void Show()
        {
            if (shown != null) ((IPageController)shown).SendDisappearing();
            shown = application.MainPage;
            if (shown is Shell shell)
            {
                // The shell's state changes before its navigation ends, which waits for the new content's page.
                shell.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Shell.CurrentState)) OnMain(() => ShowContent(shell));
                };
                ShowContent(shell);
            }
            if (shown == null) return;
            Platform.Render(shown, this);
            ((IPageController)shown).SendAppearing();
        }

        // As the Shell renderer does, makes the page of the current content; when a modal page comes or goes, the
        // page now on top appears (a page already shown does not appear twice).
        void ShowContent(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content) content.GetOrCreateContent();
            if (shell.Navigation.ModalStack.Count == modals) return;
            modals = shell.Navigation.ModalStack.Count;
            if (shell.CurrentPage is IPageController top) top.SendAppearing();
        }

        static void OnMain(Action action)
        {
            if (MainThreadDispatcher.IsMainThread) action(); else MainThreadDispatcher.Post(action);
        }
    }
}
