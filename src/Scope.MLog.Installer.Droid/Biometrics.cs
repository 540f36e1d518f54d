using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.Biometric;
using AndroidX.Fragment.App;
using Java.Lang;
using Java.Util.Concurrent;
using Javax.Crypto;
using Scope.MLog.Installer.Droid;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Resources;
using Xamarin.Forms;
using Xamarin.Essentials;
using Object = System.Object;

[assembly: Dependency(typeof(Biometrics))]
namespace Scope.MLog.Installer.Droid
{
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using System.Threading.Tasks;

    /// <summary>
    /// Handle fingerprint authentication with AndroidX.Biometric Xamarin binding.
    /// Support for android 23+.
    /// </summary>
    public class Biometrics : IBiometrics
    {
        private readonly Context _context;
        private BiometricsCryptoHelper _cryptObjectHelper { get; set; }
        private CancellationTokenSource _cancellationTokenSource;
        private static Func<Activity> _activityResolver;

        /// <summary>
        /// Uses the application context, so CanAuthenticate works without an activity.
        /// </summary>
        public Biometrics()
        {
            _context = Android.App.Application.Context;
            _cryptObjectHelper = new BiometricsCryptoHelper();
        }

        /// <summary>
        /// Set the resolver to use to get the Current activity
        /// </summary>
        /// <param name="activityResolver"></param>
        public static void SetCurrentActivityResolver(Func<Activity> activityResolver)
        {
            _activityResolver = activityResolver;
        }

        /// <summary>
        /// Gets Activity
        /// </summary>
        /// <returns>Activity</returns>
        public static Activity CurrentActivity => GetCurrentActivity();

        private static Activity GetCurrentActivity()
        {
            // The prompt needs a FragmentActivity, so a resolver must be set at startup before any
            // scan.
            if (_activityResolver == null)
                throw new InvalidOperationException("Resolver for the current activity is not set. Call Biometrics.SetCurrentActivityResolver somewhere in your startup code.");

            var current = _activityResolver();
            if (current == null)
                throw new InvalidOperationException("The configured CurrentActivityResolver returned null. You need to setup the Android implementation via CrossFingerprint.SetCurrentActivityResolver(). If you are using CrossCurrentActivity don't forget to initialize it, too!");

            return current;
        }

        /// <summary>
        /// Launch biometrics to check the identity of the user.
        /// </summary>
        /// <param name="onSuccess">Action on success of scan</param>
        /// <param name="onFailure">Action on failure of scan</param>
        /// <returns>boolean in the action with the scan state</returns>
        public async Task ScanBiometricsValid(Action onSuccess, Action<bool> onFailure)
        {
            // Each scan replaces the source, so CancelBiometricsScan only reaches the most recent
            // prompt.
            _cancellationTokenSource = new CancellationTokenSource();
            var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                .SetTitle(AppResources.Biometrics)
                .SetSubtitle(AppResources.BiometricIdentityCheck)
                .SetConfirmationRequired(false) // Alow the user to confirm its identity when a strong biometric Is used.
                .SetDeviceCredentialAllowed(false) // Allows authentication using either a user's device credential (PIN, pattern, or password) or a biometric.
                .SetNegativeButtonText(AppResources.Cancel) 
                .Build();

            var dialog = new BiometricPrompt((FragmentActivity)CurrentActivity,
                    Executors.NewSingleThreadExecutor(),
                    new AuthCallback(onSuccess, onFailure));

            var ct = _cancellationTokenSource.Token;
            // Authenticate only starts the prompt; the result comes later through the callback.
            // The dialog and the cancellation registration are kept, so CancelBiometricsScan
            // still reaches the prompt while it is shown.
            ct.Register(dialog.CancelAuthentication);
            dialog.Authenticate(promptInfo);
        }

        /// <summary>
        /// Launch biometrics and store the secure text.
        /// </summary>
        /// <param name="onSuccess">Action on success of scan</param>
        /// <param name="onFailure">Action on failure of scan</param>
        /// <param name="text">Text to secure, encrypt, with biometrics</param>
        /// <returns>boolean in the action with the scan state</returns>
        public async Task ScanBiometricsAndStore(Action onSuccess, Action<bool> onFailure, byte[] text)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                .SetTitle(AppResources.Biometrics)
                .SetSubtitle(AppResources.RegisterBiometrics)
                .SetConfirmationRequired(false) // Alow the user to confirm its identity when a strong biometric Is used.
                .SetDeviceCredentialAllowed(false) // Allows authentication using either a user's device credential (PIN, pattern, or password) or a biometric.
                .SetNegativeButtonText(AppResources.Skip) 
                .Build();

            var dialog = new BiometricPrompt((FragmentActivity)CurrentActivity,
                Executors.NewSingleThreadExecutor(),new BiometricsAuthCallback(onSuccess, onFailure, text));

            var ct = _cancellationTokenSource.Token;
            ct.Register(dialog.CancelAuthentication);
            // The cipher is given to the prompt, so it can only be used after the user
            // authenticates.
            dialog.Authenticate(promptInfo, _cryptObjectHelper.BuildCryptoObject(CipherMode.EncryptMode));
        }

        /// <summary>
        /// Launch biometrics and return the protected text.
        /// </summary>
        /// <param name="onSuccess">Action on success of scan</param>
        /// <param name="onFailure">Action on failure of scan</param>
        /// <returns>boolean in the action with the scan state</returns>
        public async Task ScanBiometricsAndGet(Action<string> onSuccess, Action<bool> onFailure)
        {
            // The stored value is the Base64 of the encrypted password written by StoreData.
            // Calling Result blocks until the read finishes, and FromBase64String throws if no
            // value was ever stored.
            var text = System.Convert.FromBase64String(SecureStorage.GetAsync("IsBiometricsUnlockSetup|password").Result);

            _cancellationTokenSource = new CancellationTokenSource();
            var promptInfo = new BiometricPrompt.PromptInfo.Builder()
                .SetTitle(AppResources.Biometrics)
                .SetSubtitle(AppResources.LoginBiometrics)
                .SetConfirmationRequired(false) // Alow the user to confirm its identity when a strong biometric Is used.
                .SetDeviceCredentialAllowed(false) // Allows authentication using either a user's device credential (PIN, pattern, or password) or a biometric.
                .SetNegativeButtonText(AppResources.Cancel) 
                .Build();

            var dialog = new BiometricPrompt((FragmentActivity)CurrentActivity,
                Executors.NewSingleThreadExecutor(), new BiometricsAuthCallback(onSuccess, onFailure, text));

            var ct = _cancellationTokenSource.Token;
            ct.Register(dialog.CancelAuthentication);
            // The decrypt cipher is built by the helper, which must use the IV saved when the
            // password was stored.
            dialog.Authenticate(promptInfo, _cryptObjectHelper.BuildCryptoObject(CipherMode.DecryptMode));
        }

        /// <summary>
        /// Cancel the biometrics scanning.
        /// </summary>
        public void CancelBiometricsScan()
        {
            // Repeat calls are ignored once cancellation has been requested.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                if (_cancellationTokenSource.Token.CanBeCanceled)
                {
                    _cancellationTokenSource.Cancel();
                    Android.Util.Log.Debug("Biometrics", "CancelBiometricsScan: _cancellationTokenSource.Cancel();");
                }
            }
        }

        /// <summary>
        /// Check if the security allows the biometrics.
        /// </summary>
        /// <returns>boolean if the security allows the biometrics</returns>
        public bool CanAuthenticate()
        {
            // Only a result of BiometricSuccess counts as usable; any other status, such as no
            // enrolment, returns false.
            return BiometricManager.From(_context).CanAuthenticate() == BiometricManager.BiometricSuccess;
        }

        /// <summary>
        /// Class for the callbacks on the scan action results.
        /// </summary>
        private class BiometricsAuthCallback : BiometricPrompt.AuthenticationCallback
        {
            readonly Action _onSuccess;
            readonly Action<string> _onGetSuccess;
            readonly Action<bool> _onFailure = null;
            /// <summary>
            /// Plain password bytes to encrypt when storing, or the encrypted bytes to decrypt when
            /// reading.
            /// </summary>
            readonly byte[] _text;

            /// <summary>
            /// Constructor for biometrics registration callback
            /// </summary>
            /// <param name="onSuccess">callback action on a success event</param>
            /// <param name="onFailure">callback action on a failure event</param>
            /// <param name="text">iv and password encrypted to save</param>
            public BiometricsAuthCallback(Action onSuccess, Action<bool> onFailure, byte[] text)
            {
                _onSuccess = onSuccess;
                _onFailure = onFailure;
                _text = text;
            }

            /// <summary>
            /// Constructor for biometrics scan callback
            /// </summary>
            /// <param name="onSuccess">callback action on a success event</param>
            /// <param name="onFailure">callback action on a failure event</param>
            /// <param name="text">iv and password encrypted to save</param>
            public BiometricsAuthCallback(Action<string> onSuccess, Action<bool> onFailure, byte[] text)
            {
                _onGetSuccess = onSuccess;
                _onFailure = onFailure;
                _text = text;
            }

            /// <summary>
            /// Callback on fingerprint authentication succeeded.
            /// </summary>
            /// <param name="result">Authentication result.</param>
            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                // Built with the Action constructor means store mode; built with the Action of
                // string constructor means read mode.
                var store = _onGetSuccess == null;
                Android.Util.Log.Debug("BiometricsAuthCallback", "OnAuthenticationSucceeded");
                // A prompt started without a crypto object has no cipher, so success is reported
                // with no data.
                if (result.CryptoObject.Cipher != null)
                {
                    try
                    {
                        // One call serves both modes: it encrypts in store mode and decrypts in
                        // read mode, according to the cipher's mode.
                        var outputBytes = result.CryptoObject.Cipher.DoFinal(_text);
                        Android.Util.Log.Debug("BiometricsAuthCallback", "Fingerprint authentication succeeded, doFinal done.");
                        ReportSuccess(outputBytes, store);

                        // The IV is saved after every successful operation, including decryption,
                        // so the next decrypt can rebuild the cipher.
                        var iv = result.CryptoObject.Cipher.GetIV();
                        BiometricsCryptoHelper.SaveIv(iv);
                    }
                    catch (BadPaddingException bPEx)
                    {
                        Android.Util.Log.Error("BiometricsAuthCallback", "Failed to encrypt the data with the generated key." + bPEx);
                        ReportError();
                    }
                    catch (IllegalBlockSizeException iBSEx)
                    {
                        Android.Util.Log.Error("BiometricsAuthCallback", "Failed to encrypt the data with the generated key." + iBSEx);
                        ReportError();
                    }
                }
                else 
                {
                    Android.Util.Log.Debug("BiometricsAuthCallback", "Biometrics authentication succeeded.");
                    // With store false and null text, GetString is given null in ReportSuccess.
                    ReportSuccess(null, false);
                }
            }

            private void ReportSuccess(byte[] text, bool store = false)
            {
                if (store == true) 
                {
                    // Runs without being awaited, so _onSuccess can fire before the encrypted
                    // value is written.
                    _ = Task.Run(async () => { await StoreData(text); });

                    // Notify result
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _onSuccess.Invoke();
                    });
                }
                else
                {
                    // Decoded as UTF-8, the encoding the password was stored in.
                    var password = System.Text.Encoding.UTF8.GetString(text);

                    // Notify result
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _onGetSuccess.Invoke(password);
                    });
                }
            }

            private async Task StoreData(byte[] encryptedPassword) 
            {
                await SecureStorage.SetAsync("IsBiometricsUnlockSetup|password", System.Convert.ToBase64String(encryptedPassword));
            }

            private void ReportError(bool userCanceled = false)
            {
                if (_onFailure != null)
                {
                    // Notify Result
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _onFailure.Invoke(userCanceled);
                    });
                }
            }

            /// <summary>
            /// Callback on fingerprint authentication error.
            /// </summary>
            /// <param name="errMsgId">Error code of the scan.</param>
            /// <param name="errString">Reason of the error.</param>
            public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
                var error = $"OnAuthenticationError: {errMsgId}:`{errString}`.";
                
                Android.Util.Log.Debug("BiometricsAuthCallback", error);
                // Code 13 is treated as the user pressing the negative button, since the message
                // text depends on the language.
                ReportError(errMsgId == BiometricPrompt.ErrorNegativeButton); //The content of the error is in the resources of os and language dependent.
            }

            /// <summary>
            /// Callback on fingerprint authentication failed.
            /// </summary>
            public override void OnAuthenticationFailed()
            {
                Android.Util.Log.Info("BiometricsAuthCallback", "Authentication failed.");
                // Called for each rejected attempt while the prompt stays open, so _onFailure can
                // fire more than once per scan.
                ReportError();
            }
        }

        /// <summary>
        /// Class for the callbacks on the scan action results.
        /// </summary>
        private class AuthCallback : BiometricPrompt.AuthenticationCallback
        {
            readonly Action _onSuccess;
            readonly Action<bool> _onFailure = null;

            public AuthCallback(Action onSuccess, Action<bool> onFailure)
            {
                _onSuccess = onSuccess;
                _onFailure = onFailure;
            }

            /// <summary>
            /// Callback on fingerprint authentication succeeded.
            /// </summary>
            /// <param name="result">Authentication result.</param>
            public override void OnAuthenticationSucceeded(BiometricPrompt.AuthenticationResult result)
            {
                // Notify result
                Device.BeginInvokeOnMainThread(() =>
                {
                    _onSuccess.Invoke();
                });
            }

            /// <summary>
            /// Callback on fingerprint authentication error.
            /// </summary>
            /// <param name="errMsgId">Error code of the scan.</param>
            /// <param name="errString">Reason of the error.</param>
            public override void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
                // Unlike BiometricsAuthCallback, this assumes _onFailure is not null.
                var userCancel = errMsgId == BiometricPrompt.ErrorNegativeButton; //The content of the error is in the resources of os and language dependent.

                // Notify Result
                Device.BeginInvokeOnMainThread(() =>
                {
                    _onFailure.Invoke(userCancel);
                });
            }

            /// <summary>
            /// Callback on fingerprint authentication failed.
            /// </summary>
            public override void OnAuthenticationFailed()
            {
                Android.Util.Log.Info("BiometricsAuthCallback", "Authentication failed");
                
                // Notify Result
                Device.BeginInvokeOnMainThread(() =>
                {
                    _onFailure.Invoke(false);
                });
            }
        }
    }
}
