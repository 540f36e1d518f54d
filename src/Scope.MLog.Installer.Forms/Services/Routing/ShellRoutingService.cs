/*
 * Routes navigation requests to the active Xamarin.Forms Shell: route strings go through Shell URI
 * navigation, while back and modal calls use the Shell's navigation stack.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Services.Routing
{
    public class ShellRoutingService : IRoutingService
    {
        public ShellRoutingService()
        {
        }

        /// <summary>
        /// Shell.Current is read on each call, so these methods need a Shell to be the
        /// application's current page when they run.
        /// </summary>
        public Task NavigateTo(string route)
        {
            return Shell.Current.GoToAsync(route);
        }

        public Task GoBack()
        {
            return Shell.Current.Navigation.PopAsync();
        }

        public Task GoBackModal() {
            return Shell.Current.Navigation.PopModalAsync();
        }

        public Task PushModal(Page page) {
            return Shell.Current.Navigation.PushModalAsync(page);
        }
    }
}
