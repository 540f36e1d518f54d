/*
 * Signs a user in with a typed username and password, or with a password released by a biometric
 * scan, and then goes to the main page. A credential sign-in resolves the environment from the
 * username, logs the client in, removes another user's offline jobs and registers the stored push
 * token. It then offers biometric registration, which always ends by navigating to the main route.
 * A biometric sign-in reads the saved username, fills both fields from the scan and reuses the
 * credential path with biometricUsed set. The "IsBiometricsUnlockSetup" preference has three
 * states: absent means never asked, true means registered, false means declined.
 */
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Api;
using Scope.MLog.Api.Exceptions;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Localization;
using Scope.MLog.Installer.Forms.Services.Notification;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Utility;
using Scope.MLog.Installer.Resources;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region ==PROPERTIES==
        public IRoutingService NavigationService { get; set; }
        public IMLogClient Client { get; set; }
        public IBiometrics Biometrics { get; set; }
        public ILocalize Localize { get; set; }
        public IPushNotificationService PushNotificationService { get; set; }
        public ILocalJobService LocalJobService { get; set; }


        private string username;
        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }

        private string password;
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        /// <summary>
        /// True only when the device can authenticate and the flag is stored as true; an absent
        /// flag and a declined (false) flag both give false.
        /// </summary>
        public bool BiometricsRegistered =>
            Biometrics.CanAuthenticate() &&
            Preferences.ContainsKey("IsBiometricsUnlockSetup") &&
            Preferences.Get("IsBiometricsUnlockSetup", false);

        public ICommand LoginWithCredentialsCommand { get; set; }
        public ICommand LoginWithBiometricsCommand { get; set; }
        public ICommand SwitchToBiometricsCommand { get; set; }

        #endregion
        public LoginViewModel()
        {
            LoginWithCredentialsCommand = new Command(async () => await LoginWithCredentials());
            SwitchToBiometricsCommand = new Command(async () => await StartBiometricsScanForLogin());
        }
        public void Init()
        {
            // BiometricsRegistered is computed with no backing field, so bindings only re-read it
            // when this event is raised.
            OnPropertyChanged(nameof(BiometricsRegistered));
            // Clears both fields each time the page is initialised, so earlier input does not stay
            // on the form.
            Username = string.Empty;
            Password = string.Empty;
        }

        public async Task StartBiometrics()
        {
            if (Preferences.Get("IsBiometricsUnlockSetup", false))
            {
                await Task.Delay(500);

                await StartBiometricsScanForLogin();
            }
        }

        #region ==HELPERS==
        async Task LoginWithCredentials(bool biometricUsed = false)
        {
            try
            {
                IsBusy = true;
                // The environment is resolved from the raw username first, and Login then receives
                // the converted username rather than the typed one.
                await EnviromentManager.ResolveEnviroment(Username);
                string enviromentUser = EnviromentManager.ResolveEnviromentUsername(Username);
                await Client.Login(enviromentUser, Password);
                // The device keeps one user's offline jobs: another user's sign-in removes them,
                // so no page shows the previous user's jobs or sync counts.
                var userId = Session.Instance.Self.Id;
                // Get falls back to the current id, so the first sign-in on a device deletes
                // nothing. Example: a stored id of 7 and a new id of 9 deletes every local job; a
                // stored id of 9 deletes none.
                if (Preferences.Get("LocalJobsUserId", userId) != userId)
                {
                    foreach (var job in await LocalJobService.GetLocalJobs())
                        await LocalJobService.DeleteJob(job);
                }
                Preferences.Set("LocalJobsUserId", userId);
                // Push registration, clearing IsBusy and the registration prompt all run on the
                // main thread, and the prompt is where navigation happens.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    string deviceToken = await SecureStorage.GetAsync("device_token");
                    // With no stored device token the push registration step is skipped and
                    // sign-in still continues.
                    if (!string.IsNullOrEmpty(deviceToken))
                    {
                        await PushNotificationService.RegisterToNotifications(deviceToken);
                    }
                    IsBusy = false;

                    await StartBiometricsScanForRegistration();
                });
            }
            catch (GetTokenException ex)
            {
                // A token failure during a biometric sign-in means the stored password no longer
                // works, so the flag is removed; with the key absent, the next credential sign-in
                // offers registration again.
                Crashes.TrackError(ex);
                IsBusy = false;
                if (biometricUsed)
                {
                    Preferences.Remove("IsBiometricsUnlockSetup");
                    OnPropertyChanged(nameof(BiometricsRegistered));
                    SnackBar.Error(AppResources.BiometricLoginFailed);
                }
                else
                {
                    SnackBar.Error(AppResources.ErrorLogin);
                }
            }
            catch (Exception ex)
            {
                // Other failures show the generic error and leave the biometric flag as it is.
                Crashes.TrackError(ex);
                IsBusy = false;
                SnackBar.Error(AppResources.ErrorLogin);
            }
        }

        public async Task StartBiometricsScanForLogin()
        {
            if (Biometrics.CanAuthenticate() && Preferences.Get("IsBiometricsUnlockSetup", false))
            {
                string username = SecureStorage.GetAsync("IsBiometricsUnlockSetup|username").Result;
                // The failure callback does nothing, so a failed or cancelled scan leaves the form
                // unchanged and IsBusy untouched.
                await Biometrics.ScanBiometricsAndGet(async (decryptedPassword) =>
                {
                    Username = username;
                    Password = decryptedPassword;
                    await LoginWithCredentials(true);
                }, _ => { });
            }
        }

        public async Task StartBiometricsScanForRegistration()
        {
            // Registration is offered only while the key has never been written, so a stored true
            // or false stops the prompt.
            if (Biometrics.CanAuthenticate() && !Preferences.ContainsKey("IsBiometricsUnlockSetup"))
            {
                // On success the flag becomes true and the username is saved under the key that
                // StartBiometricsScanForLogin reads; the password is handed to the scan as bytes.
                await Biometrics.ScanBiometricsAndStore(async () =>
                {
                    Preferences.Set("IsBiometricsUnlockSetup", true);
                    await SecureStorage.SetAsync("IsBiometricsUnlockSetup|username", Username);
                    ShowNotification(AppResources.BiometricRegSuccess);
                }, (userCanceled) =>
                   {
                       // Only a user cancellation records a decline; other failures leave the key
                       // absent, so the prompt returns after the next sign-in.
                       if (userCanceled)
                       {
                           SkipBiometricsRegistration();
                       }
                   }, 
                    // UTF-8 keeps every character of the password for the fingerprint sign-in.
                    Encoding.UTF8.GetBytes(Password));
            }

            // Runs whether or not registration was offered, after the scan call has returned.
            await NavigationService.NavigateTo("///main");
        }

        private void SkipBiometricsRegistration()
        {
            // Writing false rather than removing the key keeps the registration check from
            // prompting again, while BiometricsRegistered still reads false.
            Preferences.Set("IsBiometricsUnlockSetup", false);
            Biometrics.CancelBiometricsScan();
        }

        private void ShowNotification(string message)
        {
            SnackBar.Success(message);
        }
        #endregion
    }
}
