/*
 * Picks the start route at launch: after a short delay it checks authentication, network access
 * and the stored env value, then logs out, resolves the environment for the session user and opens
 * the main route, or opens the login route.
 */
using System.Threading.Tasks;
using Scope.MLog.Api;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Utility;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class LoadingViewModel : BaseViewModel
    {
        public IRoutingService RoutingService { get; set; }

        public IMLogClient Client { get; set; }

        public AppShellViewModel AppShellViewModel { get; set; } = App.Resolve<AppShellViewModel>();

        public async Task Init()
        {
            IsBusy = true;

            // this prevents the splash screen black outline from being displayed for a split second
            await Task.Delay(500);

            bool isAuthenticated = await Client.IsAuthenticated();
            bool isInternetAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;

            var env = await SecureStorage.GetAsync("env");

            // && binds tighter than ||, so an authenticated client passes on its own, while
            // without internet a session user must already exist.
            if (isAuthenticated || !isInternetAvailable && Session.Instance.Self != null)
            {
                // Below is a safeguard in case env is not set.
                if (string.IsNullOrEmpty(env))
                {
                    // Without a stored env value no environment key can be built, so Logout is
                    // called instead of routing to main.
                    await AppShellViewModel.Logout();
                }
                else
                {
                    // The key is the session user's name and the stored env value joined by "@".
                    await EnviromentManager.ResolveEnviroment(Session.Instance.Self.Username + "@" + env);

                    await RoutingService.NavigateTo("///main");
                }
            }
            else
            {
                await RoutingService.NavigateTo("///login");
            }
        }
    }
}
