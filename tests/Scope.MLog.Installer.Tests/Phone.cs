using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using AndroidX.Biometric;
using Scope.MLog.Api;
using Scope.MLog.Installer.Droid;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Main = Xamarin.Forms.Platform.Android.MainThreadDispatcher;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>Tests that each start the app MainActivity starts on a clean device.</summary>
    public abstract class StartedTests : IAsyncLifetime
    {
        protected readonly MLogServerFixture fixture;

        protected StartedTests(MLogServerFixture fixture) => this.fixture = fixture;

        public virtual Task InitializeAsync() => Phone.Start(fixture);

        public Task DisposeAsync() => Phone.Stop();
    }

    /// <summary>Tests that each start on a clean device with the seed's installer signed in.</summary>
    public abstract class SignedInTests : StartedTests
    {
        protected SignedInTests(MLogServerFixture fixture) : base(fixture) { }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await Phone.SignIn();
        }
    }

    /// <summary>
    /// The phone for the job tests: starts the app MainActivity starts on a clean device against the
    /// server stand-in's seed, signs in as the login page's button does, and reads the screen.
    /// </summary>
    static class Phone
    {
        static string previous;

        /// <summary>A clean, online device whose app has settled on the login page.</summary>
        public static async Task Start(MLogServerFixture fixture)
        {
            fixture.Server.Reload();
            previous = DeviceStorage.Folder;
            // View models of earlier apps still listen for messages until they are collected.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            DeviceStorage.Folder = Path.Combine(Path.GetTempPath(), "mlog-jobs-" + Guid.NewGuid().ToString("N"));
            Session.Instance.ClearToken();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            PickedFiles.Clear();
            BiometricPrompt.Finger = FingerResponse.Cancel;
            Restart();
            await Wait(() => Route == "//login");
        }

        /// <summary>Puts the device back online on its earlier folder and removes the test's one.</summary>
        public static async Task Stop()
        {
            await Settled();
            var folder = DeviceStorage.Folder;
            (DeviceStorage.Folder, Connectivity.NetworkAccess) = (previous, NetworkAccess.Internet);
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
                // The app may still be writing there.
            }
        }

        /// <summary>Android starts the app again on the same device.</summary>
        public static void Restart() =>
            new Android.App.Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity)));

        /// <summary>Types the name and password on the login page and taps its button; the finger skips registration.</summary>
        public static async Task<LoginViewModel> TypeLogin(string username, string password)
        {
            var login = await Model<LoginViewModel>();
            await Main.InvokeAsync(() =>
            {
                login.Username = username;
                login.Password = password;
                login.LoginWithCredentialsCommand.Execute(null);
            });
            return login;
        }

        /// <summary>Signs the seed's installer in and waits for the dashboard's first load.</summary>
        public static async Task SignIn()
        {
            await TypeLogin("installer", "installer123");
            await Wait(() => Route.StartsWith("//main") && Top?.BindingContext is BaseViewModel m
                && !(m is LoginViewModel) && m.DataLoaded && !m.IsBusy);
        }

        /// <summary>Hands the device's user a file of size bytes for the next picker or camera call.</summary>
        public static string Hand(string name, int size = 3)
        {
            var path = Path.Combine(DeviceStorage.Folder, name);
            File.WriteAllBytes(path, new byte[size]);
            PickedFiles.Enqueue(path);
            return name;
        }

        /// <summary>Fails unless condition comes to hold on the main thread within 15 s.</summary>
        public static async Task Wait(Func<bool> condition, string because = null) =>
            Assert.True(await Main.UntilAsync(condition, TimeSpan.FromSeconds(15)), because);

        public static string Route => Shell.Current?.CurrentState?.Location?.ToString();

        public static Task Go(string route) => Main.InvokeAsync(() => Shell.Current.GoToAsync(route));

        public static Task Do(Action action) => Main.InvokeAsync(action);

        /// <summary>Waits until the main thread has had nothing to do for a moment.</summary>
        public static Task Settled() => Main.WaitIdleAsync();

        public static Task<T> Get<T>(Func<T> read) => Main.InvokeAsync(read);

        /// <summary>The view model of the page on top (modal or current) once it is a T.</summary>
        public static async Task<T> Model<T>() where T : class
        {
            T model = null;
            await Wait(() => (model = Top?.BindingContext as T) != null, $"no {typeof(T).Name} on screen");
            return model;
        }

        /// <summary>Waits until a page's first load (or a reload) has run.</summary>
        public static async Task<T> Loaded<T>(T model) where T : BaseViewModel
        {
            await Wait(() => model.DataLoaded && !model.IsBusy && !model.IsRefreshing, $"{typeof(T).Name} did not load");
            return model;
        }

        /// <summary>Goes to the route and waits until its page has appeared and finished loading.</summary>
        public static async Task<T> Open<T>(string route) where T : Page
        {
            await Go(route);
            await Wait(() => Top is T && !((BaseViewModel)Top.BindingContext).IsBusy, $"{typeof(T).Name} did not open");
            await Settled();
            return (T)Top;
        }

        /// <summary>Runs a view model's command on the main thread, as a tap does, and waits for it.</summary>
        public static async Task Run(System.Windows.Input.ICommand command, object parameter = null)
        {
            await Do(() => command.Execute(parameter));
            await Settled();
        }

        public static Page Top => Shell.Current?.Navigation.ModalStack.LastOrDefault() ?? Shell.Current?.CurrentPage;

        /// <summary>The snackbar's text on the page on top, or null; read it on the main thread.</summary>
        public static string Snack => All(Top).OfType<Label>().FirstOrDefault(l => l.StyleClass?.Contains("SnackBar") == true)?.Text;

        public static Task Snacked(string text) => Wait(() => Snack == text, "snackbar " + text);

        /// <summary>The text of the label that follows the label showing title on the page on top.</summary>
        public static Task<string> Beside(string title) => Get(() =>
            All(Top).OfType<Label>().SkipWhile(l => l.Text != title).Skip(1).FirstOrDefault()?.Text);

        /// <summary>Taps the button showing text, or named so for automation, on the page on top.</summary>
        public static Task Tap(string text) => Do(() =>
            ((IButtonController)All(Top).OfType<Button>().First(b => b.Text == text || b.AutomationId == text)).SendClicked());

        /// <summary>An element and everything under it.</summary>
        public static IEnumerable<Element> All(Element element) => element == null ? Enumerable.Empty<Element>()
            : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));

        /// <summary>What the phone writes (standard output) while act runs and the app settles.</summary>
        public static async Task<string> Shown(Func<Task> act)
        {
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(shown));
            try
            {
                await act();
                await Main.WaitIdleAsync();
            }
            finally
            {
                Console.SetOut(console);
            }
            return shown.ToString();
        }
    }
}
