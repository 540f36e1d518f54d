/*
 * Shows long or short Android toasts for the shared forms layer. Each call is posted to the main
 * thread through Xamarin.Essentials, so it works from background threads and returns before the
 * toast appears.
 */
using Android.App;
using Android.Widget;
using Scope.MLog.Installer.Forms.Services.Notification;

namespace Scope.MLog.Installer.Droid.Services
{
    public class ToastMessageService : IToastMessageService
    {
        public void LongAlert(string message)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        Toast.MakeText(Application.Context, message, ToastLength.Long).Show()
            );
        }

        public void ShortAlert(string message)
        {
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        Toast.MakeText(Application.Context, message, ToastLength.Short).Show()
            );
        }
    }
}
