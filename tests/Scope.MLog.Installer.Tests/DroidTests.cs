/*
 * Runs the started app against the Android-side services it wires up: fingerprint unlock, push
 * registration and incoming messages, media saving, text to speech and the map's info window. Work
 * that touches the app's UI or services goes through Main.InvokeAsync, and Until polls a condition
 * on that dispatcher, giving it 15 seconds, so asynchronous effects can be awaited. SignIn sets
 * the fingerprint answer before typing the login, because the registration prompt comes up as part
 * of signing in, and it returns once the route reaches //main. Notifications, toasts and speech
 * are caught as output text with Phone.Shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Maps;
using Android.Widget;
using AndroidX.Biometric;
using Firebase.Messaging;
using Scope.MLog.Api;
using Scope.MLog.Installer.Droid;
using Scope.MLog.Installer.Forms;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.ViewModels;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xunit;
using Main = Xamarin.Forms.Platform.Android.MainThreadDispatcher;
using Renderers = Xamarin.Forms.Platform.Android.Platform;

namespace Scope.MLog.Installer.Tests
{
    /// <summary>
    /// The Android services through the app MainActivity starts, each test on a clean device.
    /// </summary>
    [Collection(MLogServerFixture.Collection)]
    public sealed class DroidTests : StartedTests
    {
        public DroidTests(MLogServerFixture fixture) : base(fixture) { }

        static Task<bool> Until(Func<bool> condition) => Main.UntilAsync(condition, TimeSpan.FromSeconds(15));

        /// <summary>
        /// SecureStorage.GetAsync returns Task.FromResult, so Result does not block, and the lookup
        /// can sit inside an Until condition.
        /// </summary>
        static string Stored(string key) => SecureStorage.GetAsync(key).Result;

        /// <summary>Signs a seed installer in with the password, the finger answering the registration prompt.</summary>
        static async Task<LoginViewModel> SignIn(FingerResponse finger, string username = "installer", string password = "installer123")
        {
            BiometricPrompt.Finger = finger;
            var login = await Phone.TypeLogin(username, password);
            await Phone.Wait(() => Phone.Route.StartsWith("//main"));
            return login;
        }

        /// <summary>
        /// The second row uses a password with non-ASCII letters, which must come back unchanged
        /// after the biometric sign-in.
        /// </summary>
        [Theory]
        [InlineData("installer", "installer123")]
        [InlineData("installer3", "pässwörd345")]
        public async Task FingerprintKeepsThePasswordEncryptedAndSignsInWithIt(string username, string password)
        {
            await SignIn(FingerResponse.Accept, username, password);
            // Setup ends asynchronously after sign-in; both the flag in Preferences and the kept
            // password in SecureStorage must appear before the stored bytes are checked.
            Assert.True(await Until(() => Preferences.Get("IsBiometricsUnlockSetup", false) && Stored("IsBiometricsUnlockSetup|password") != null));
            var kept = Convert.FromBase64String(Stored("IsBiometricsUnlockSetup|password"));
            // Both passwords, 12 and 13 bytes in UTF-8, are expected to be kept as 16 bytes, and
            // the plain text must not appear in them.
            Assert.Equal(16, kept.Length);
            Assert.DoesNotContain(password, Encoding.UTF8.GetString(kept));

            await Main.InvokeAsync(() => App.Resolve<AppShellViewModel>().Logout());
            Assert.True(await Until(() => Phone.Route == "//login"));
            var login = await Main.InvokeAsync(() => App.Resolve<LoginViewModel>());
            // The fingerprint answer is still Accept from SignIn, so this biometric sign-in goes
            // through and fills Username and Password back from the kept value.
            await Main.InvokeAsync(() => login.StartBiometricsScanForLogin());

            Assert.True(await Until(() => Phone.Route.StartsWith("//main")));
            // Session.Instance.Self shows that the signed-in user is the one restored, not only
            // that the login fields were filled.
            Assert.Equal((username, password), (login.Username, login.Password));
            Assert.Equal(username, Session.Instance.Self.Username);
        }

        [Fact]
        public async Task CancelledFingerprintRegistrationIsASkip()
        {
            await SignIn(FingerResponse.Cancel);

            Assert.True(await Until(() => Preferences.ContainsKey("IsBiometricsUnlockSetup")));
            // A default of true makes this pass only when false was actually stored, and
            // ContainsKey above rules out a missing key.
            Assert.False(Preferences.Get("IsBiometricsUnlockSetup", true));
            Assert.Null(Stored("IsBiometricsUnlockSetup|password"));
        }

        [Fact]
        public async Task PushRegistersTheInstallerTemplateWithTagsAndLogoutUnregisters()
        {
            // A fresh token per run keeps registrations from earlier tests out of RegistrationsOf.
            var token = "token-" + Guid.NewGuid().ToString("N");
            await FirebaseMessagingService.DeliverNewToken(token);
            Assert.True(await Until(() => Stored("device_token") == token));

            await SignIn(FingerResponse.Cancel);

            var registrations = NotificationHub.RegistrationsOf(token);
            // Besides the single installer template registration, at least one non-template
            // registration is expected for the token.
            Assert.Contains(registrations, r => !(r is TemplateRegistration));
            var template = registrations.OfType<TemplateRegistration>().Single();
            Assert.Equal("installer", template.TemplateName);
            // The tags expected for the seed installer: the app, user id 1 and the Live
            // environment.
            Assert.Equal(new[] { "App:MLogInstaller", "UserId:1", "Environment:Live" }, template.Tags);
            // The $(...) placeholders are template expressions that Azure Notification Hubs fills
            // from each message's properties.
            Assert.Equal("{\"notification\":{\"icon\":\"$(icon)\",\"sound\":\"$(sound_android)\",\"body\":\"$(message)\"}}", template.BodyTemplate);

            await Main.InvokeAsync(() => App.Resolve<AppShellViewModel>().Logout());
            // Logout must remove every registration held for the token, template or not.
            Assert.Empty(NotificationHub.RegistrationsOf(token));
        }

        [Fact]
        public async Task IncomingMessageBecomesNotificationAndToast()
        {
            var message = new RemoteMessage("mlog", new RemoteMessage.Notification("Job J-1", "Vehicle ready", "marker", "bell"));

            var shown = await Phone.Shown(() => FirebaseMessagingService.DeliverMessage(message));

            // The sound name bell from the message is expected as a raw resource URI in the app's
            // package.
            Assert.Contains("[notification 0] Job J-1: Vehicle ready (sound android.resource://com.scope.mlog.installer/raw/bell)", shown);
            Assert.Contains("[toast short] Vehicle ready", shown);
        }

        [Fact]
        public async Task DataOnlyMessageIsNotifiedUnderTheAppsTitle()
        {
            // With no notification part, the text comes only from the message data entry, so the
            // title falls back to MLog message.
            var message = new RemoteMessage("mlog", data: new Dictionary<string, string> { ["message"] = "Unit arrived" });

            var shown = await Phone.Shown(() => FirebaseMessagingService.DeliverMessage(message));

            Assert.Contains("[notification 0] MLog message: Unit arrived", shown);
            Assert.Contains("[toast short] Unit arrived", shown);
        }

        [Fact]
        public async Task MediaSaveWritesTheDownloadedFile()
        {
            var bytes = Encoding.UTF8.GetBytes("photo bytes");

            // The save runs on the main thread; the file is expected under the device folder's
            // storage/Download, with a media scan line in the output.
            var shown = await Phone.Shown(() => Main.InvokeAsync(() => App.Resolve<IMediaService>().SaveImageFromStream(new MemoryStream(bytes), "photo.jpg")));

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(DeviceStorage.Folder, "storage", "Download", "photo.jpg")));
            Assert.Contains("[media] scanned photo.jpg", shown);
        }

        [Fact]
        public async Task SpeechFindsALocaleForTheLanguageAndRefusesAnUnknownOne()
        {
            var speech = await Main.InvokeAsync(() => App.Resolve<ISpeechService>());

            // The device offers en-US, de-DE, fr-FR and it-IT, so de-CH has no exact match and is
            // spoken with de-DE by language alone; xx matches no language and is refused.
            Assert.Contains("[speech de-DE] Guten Tag", await Phone.Shown(() => speech.Speak("Guten Tag", "de-CH")));
            var refused = await Assert.ThrowsAsync<Exception>(() => speech.Speak("Hallo", "xx-XX"));
            Assert.Equal("Locale is not available for language - xx-XX", refused.Message);
        }

        [Fact]
        public async Task MapInfoWindowShowsThePinsTitleSubtitleAndSubtext()
        {
            // The markers share longitude 28 and differ by latitude, title, address and subtext,
            // so the info window's texts identify which one was tapped.
            static MapMarker Marker(double latitude, string title, string address, string subtext) =>
                new MapMarker(new Position(latitude, 28), title) { Info = new MarkerInfo { Title = title, Content = address, Subtext = subtext } };
            var map = await Main.InvokeAsync(() =>
            {
                var model = App.Resolve<MapViewModel>();
                model.InitMap(new MapParams { Markers = new List<MapMarker> { Marker(-26.1, "J-1", "1 Main Rd", "install"), Marker(-26.2, "J-2", "2 Side St", "dispatch") } });
                Shell.Current.Navigation.PushAsync(new ContentPage { Content = model.Map });
                return model.Map;
            });
            GoogleMap shown = null;
            // Waits for the page's renderer to create its GoogleMap and add both markers; the
            // lambda keeps that map in shown for the steps below.
            Assert.True(await Until(() => (shown = (Renderers.GetRenderer(map) as MapRenderer)?.ShownMap)?.Markers.Count == 2));

            var window = await Main.InvokeAsync(() =>
            {
                // The tap and the read of InfoWindow run together on the main thread, so the
                // window that is read belongs to this tap.
                shown.TapMarker(shown.Markers[1]);
                return shown.InfoWindow;
            });

            Assert.NotNull(window);
            string Text(int id) => window.FindViewById<TextView>(id).Text;
            Assert.Equal(("J-2", "2 Side St", "dispatch"), (Text(Resource.Id.InfoWindowTitle), Text(Resource.Id.InfoWindowSubtitle), Text(Resource.Id.InfoWindowSubtext)));
            Assert.Equal(new[] { "marker", "marker_green" }, map.CustomPins.Select(p => p.Icon));
            // After the tap, CustomPins and the shown markers each carry one marker and one
            // marker_green icon, and the shown markers are expected with J-2 on marker_green ahead
            // of J-1.
            Assert.Equal(new (string, int?)[] { ("J-2", Resource.Drawable.marker_green), ("J-1", Resource.Drawable.marker) }, shown.Markers.Select(m => (m.Title, m.Icon)));
        }
    }
}
