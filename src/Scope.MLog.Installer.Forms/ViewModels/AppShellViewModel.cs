/*
 * Signs the user out: ExecuteLogout runs Logout, which unregisters push notifications with the
 * stored device token, logs the API client out, broadcasts "ResetData" and routes to login, in
 * that order.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Scope.MLog.Api;
using Scope.MLog.Installer.Forms.Services.Notification;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class AppShellViewModel : BaseViewModel
    {
        public IMLogClient MLogClient { get; set; }
        public IRoutingService RoutingService { get; set; }
        public IPushNotificationService PushNotificationService { get; set; }
        public ICommand ExecuteLogout =>
        new Command(async () => await Logout());

        public async Task Logout()
        {
            // The token is read before the client logs out, and a throw here or while
            // unregistering skips the logout, the reset message and the navigation.
            var deviceToken = await SecureStorage.GetAsync("device_token");
            await PushNotificationService.UnregisterFromNotifications(deviceToken);
            MLogClient.Logout();
            MessagingCenter.Send(this, "ResetData");
            await RoutingService.NavigateTo("///login");
        }
    }
}
