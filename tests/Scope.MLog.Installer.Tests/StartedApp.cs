using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Scope.MLog.Api;
using Scope.MLog.Installer.Droid;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Main = Xamarin.Forms.Platform.Android.MainThreadDispatcher;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The app as MainActivity starts it on a clean device, and what a user does with it.
    /// </summary>
    static class StartedApp
    {
        /// <summary>
        /// Starts the app on a fresh device folder and waits until it shows the login page.
        /// </summary>
        public static async Task StartAsync()
        {
            DeviceStorage.Folder = Path.Combine(Path.GetTempPath(), "mlog-test-" + Guid.NewGuid().ToString("N"));
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Session.Instance.ClearToken();
            new Instrumentation().StartActivitySync(new Intent(Android.App.Application.Context, typeof(MainActivity)));
            Assert.True(await Until(() => Route == "//login"));
        }

        public static string Route => Shell.Current.CurrentState.Location.ToString();

        public static Page Shown => Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage;

        public static Task<bool> Until(Func<bool> condition) => Main.UntilAsync(condition, TimeSpan.FromSeconds(15));

        /// <summary>
        /// Types the user and password on the login page and signs in.
        /// </summary>
        public static async Task SignInAsync(string username = "installer", string password = "installer123")
        {
            var login = await Main.InvokeAsync(() => App.Resolve<LoginViewModel>());
            await Main.InvokeAsync(() =>
            {
                login.Username = username;
                login.Password = password;
                login.LoginWithCredentialsCommand.Execute(null);
            });
            Assert.True(await Until(() => Route.StartsWith("//main")));
        }

        /// <summary>
        /// Goes to the route and waits until its page has appeared and finished loading.
        /// </summary>
        public static async Task<T> Open<T>(string route) where T : Page
        {
            await Main.InvokeAsync(() => Shell.Current.GoToAsync(route));
            Assert.True(await Until(() => Shown is T && !((BaseViewModel)Shown.BindingContext).IsBusy));
            await Main.WaitIdleAsync();
            return (T)Shown;
        }

        /// <summary>
        /// Runs a command of a view model on the main thread, as a tap does, and waits for it.
        /// </summary>
        public static async Task Run(System.Windows.Input.ICommand command, object parameter = null)
        {
            await Main.InvokeAsync(() => command.Execute(parameter));
            await Main.WaitIdleAsync();
        }
    }
}
