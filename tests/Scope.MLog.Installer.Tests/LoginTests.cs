/*
 * Drives password login, restart and logout through the app's own login page and shell on a device
 * that StartedTests resets before every test. The tests type into the live LoginViewModel, wait on
 * the Shell route, and then check the shared Session.Instance and SecureStorage, which Phone.Start
 * clears each time.
 */
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Forms.ViewModels;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// Start, password login and logout through the app MainActivity starts, on a clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class LoginTests : StartedTests
    {
        public LoginTests(MLogServerFixture fixture) : base(fixture) { }

        [Fact]
        public async Task StartShowsLoginSignedOutAndMainSignedInEvenOfflineButNotWithoutItsEnvironment()
        {
            // The installer signs in while online so the device holds a session. The network is
            // then cut, so the restart that follows can only decide its first page from what was
            // stored.
            await Phone.SignIn();
            Connectivity.NetworkAccess = NetworkAccess.None;

            Phone.Restart();
            await Phone.Wait(() => Phone.Route?.StartsWith("//main") == true);

            // Only the stored "env" entry is removed. The next start therefore lands on login and
            // leaves Session.Instance.Self null, even though the rest of the stored session is
            // still there.
            SecureStorage.Remove("env");
            Phone.Restart();
            await Phone.Wait(() => Phone.Route == "//login");
            Assert.Null(Session.Instance.Self);
        }

        [Fact]
        public async Task PasswordLoginSignsInToTheEnvironmentOfTheSuffix()
        {
            // The "@TEST" suffix picks the environment. The assertion below expects
            // Enviroment.Current to be Test, SecureStorage "env" to be "test", and the session's
            // username to be the bare "installer".
            await Phone.TypeLogin("installer@TEST", "installer123");

            await Phone.Wait(() => Phone.Route?.StartsWith("//main") == true);
            Assert.Equal((Enviroments.Test, "test", "installer"), (Enviroment.Current, await SecureStorage.GetAsync("env"), Session.Instance.Self.Username));
        }

        [Fact]
        public async Task LoginRefusesAWrongPasswordAndAUserWhoIsNoInstaller()
        {
            // Both pairs are typed on the same login page, one after the other: a wrong password,
            // and a user whose password is right but who is no installer.
            foreach (var (username, password) in new[] { ("installer", "wrong"), ("customer", "customer123") })
            {
                var login = await Phone.TypeLogin(username, password);

                await Phone.Snacked(AppResources.ErrorLogin);
                // IsBusy false shows that the login command has finished and handed the page back,
                // rather than still running.
                Assert.Equal(("//login", false), (Phone.Route, login.IsBusy));
                Assert.Null(Session.Instance.Self);
                // The X button is tapped between passes. If the first snackbar stayed up, the next
                // pass's Snacked wait would already hold on its text alone.
                await Phone.Tap("X");
            }
        }

        [Fact]
        public async Task LogoutFromTheMenuEndsTheSessionAndLeavesNoPasswordOnScreen()
        {
            await Phone.SignIn();

            // Runs the shell view model's logout command on the main thread, as picking it from
            // the menu does.
            await Phone.Do(() => ((AppShellViewModel)Shell.Current.BindingContext).ExecuteLogout.Execute(null));

            await Phone.Wait(() => Phone.Route == "//login");
            var login = await Phone.Model<LoginViewModel>();
            // The password field is waited on rather than asserted, because it is cleared while
            // the login page is being shown again.
            await Phone.Wait(() => login.Password == "");
            Assert.Null(await Session.Instance.GetToken());
        }
    }
}
