using Android.App;
using Android.Content.PM;
using Android.OS;
using Scope.MLog.Installer.Droid.Services;
using Scope.MLog.Installer.Forms;

namespace Scope.MLog.Installer.Droid
{
    /// <summary>
    /// What Android starts: sets up Forms and Essentials, lets the fingerprint prompt find this activity, and loads
    /// the app with the Android implementations of its platform services.
    /// </summary>
    [Activity(Label = "MLog Installer", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>The running activity: the context of notifications and of the fingerprint prompt.</summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Biometrics.SetCurrentActivityResolver(() => Instance);

            var notificationTagService = new NotificationTagService();
            LoadApplication(new App(new Biometrics(), new PushNotificationService(notificationTagService), notificationTagService,
                new NotificationService(), new MediaService(), new NativeSpeechService(), new ToastMessageService()));
        }
    }
}
