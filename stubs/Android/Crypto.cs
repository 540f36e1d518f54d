// Stands in for the Android SDK's Java runtime and crypto (Java.Lang, Java.IO, Java.Util, Java.Security, Javax.Crypto,
// Android.Security.Keystore) and the AndroidX.Biometric binding. The key store keeps keys per alias in the device
// folder, the cipher really encrypts with .NET's AES, and the fingerprint prompt is answered by the device's finger.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Content;
using Android.Security.Keystore;
using AndroidX.Fragment.App;
using Java.Security;
using Java.Security.Spec;
using Java.Util.Concurrent;
using Javax.Crypto;
using Javax.Crypto.Spec;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) => this.value = value;
        public override string ToString() => value;
    }
}

namespace Java.IO
{
    public sealed class File : Java.Lang.Object
    {
        readonly string path;
        public File(string path) => this.path = path;
        public override string ToString() => path;
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) => (Language, Country) = (language, country);
        /// <summary>
        /// Always en_US here, whereas Android's Locale.getDefault() gives the device's current
        /// locale.
        /// </summary>
        public static Locale Default { get; } = new Locale("en", "US");
        public string Language { get; }
        public string Country { get; }
        public override string ToString() => $"{Language}_{Country}";
    }
}

namespace Java.Util.Concurrent
{
    public interface IExecutor { void Execute(Action command); }
    public interface IExecutorService : IExecutor { }

    public static class Executors
    {
        public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();

        // Runs commands one after another, off the calling thread.
        sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
        {
            Task tail = Task.CompletedTask;

            public void Execute(Action command)
            {
                // Commands still run one at a time and in order, but each may land on a different
                // thread-pool thread, whereas Java's single-thread executor runs them all on one
                // worker thread.
                lock (this) tail = tail.ContinueWith(_ =>
                {
                    try { command(); }
                    catch (Exception e) { Console.Error.WriteLine($"[executor] uncaught {e}"); }
                }, TaskScheduler.Default);
            }
        }
    }
}

namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec { }
}

namespace Java.Security
{
    public interface IKey { }

    /// <summary>The device's "AndroidKeyStore": keys per alias, in keystore.json in the device folder.</summary>
    public sealed class KeyStore : Java.Lang.Object
    {
        static readonly object sync = new object();
        bool loaded;

        public interface ILoadStoreParameter { }
        public static KeyStore GetInstance(string type) => type == "AndroidKeyStore" ? new KeyStore() : throw new ArgumentException($"{type} not found");
        public void Load(ILoadStoreParameter param) => loaded = true;
        public bool IsKeyEntry(string alias) => Keys().ContainsKey(alias);
        public IKey GetKey(string alias, char[] password) => Keys().TryGetValue(alias, out var key) ? new AndroidKey(key) : null;
        public void DeleteEntry(string alias) => Change(keys => keys.Remove(alias));

        /// <summary>
        /// An unloaded store throws InvalidOperationException here, whereas Java's KeyStore throws
        /// KeyStoreException.
        /// </summary>
        Dictionary<string, StoredKey> Keys() => loaded ? Read() : throw new InvalidOperationException("Uninitialized keystore");

        /// <summary>
        /// Key material sits in Base64 in this readable file, whereas Android keeps keystore key
        /// material out of the app's reach.
        /// </summary>
        static string PathOf => System.IO.Path.Combine(Xamarin.Essentials.DeviceStorage.Folder, "keystore.json");

        static Dictionary<string, StoredKey> Read()
        {
            lock (sync) return File.Exists(PathOf) ? JsonSerializer.Deserialize<Dictionary<string, StoredKey>>(File.ReadAllText(PathOf)) : new Dictionary<string, StoredKey>();
        }

        internal static void Change(Action<Dictionary<string, StoredKey>> change)
        {
            lock (sync)
            {
                var keys = Read();
                change(keys);
                Directory.CreateDirectory(Xamarin.Essentials.DeviceStorage.Folder);
                File.WriteAllText(PathOf, JsonSerializer.Serialize(keys));
            }
        }
    }

    sealed record StoredKey(string Key, string[] BlockModes, string[] Paddings, bool UserAuthentication);

    sealed class AndroidKey : Java.Lang.Object, ISecretKey
    {
        public AndroidKey(StoredKey entry) => Entry = entry;
        public StoredKey Entry { get; }
    }
}

namespace Javax.Crypto
{
    public interface ISecretKey : IKey { }
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }
    public class BadPaddingException : Exception { public BadPaddingException(string message) : base(message) { } }
    public class IllegalBlockSizeException : Exception { public IllegalBlockSizeException(string message) : base(message) { } }

    public sealed class KeyGenerator : Java.Lang.Object
    {
        KeyGenParameterSpec spec;

        public static KeyGenerator GetInstance(string algorithm, string provider) => algorithm == KeyProperties.KeyAlgorithmAes && provider == "AndroidKeyStore"
            ? new KeyGenerator() : throw new ArgumentException($"{algorithm} from {provider} not available");

        public void Init(IAlgorithmParameterSpec @params) => spec = (KeyGenParameterSpec)@params;

        /// <summary>A new 256-bit AES key, kept in the key store under the spec's alias.</summary>
        public ISecretKey GenerateKey()
        {
            var entry = new StoredKey(Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), spec.BlockModes, spec.Paddings, spec.UserAuthenticationRequired);
            KeyStore.Change(keys => keys[spec.Alias] = entry);
            return new AndroidKey(entry);
        }
    }

    /// <summary>AES/CBC/PKCS7Padding with a key-store key: a fresh IV on encryption, the given IV on decryption.</summary>
    public sealed class Cipher : Java.Lang.Object
    {
        CipherMode mode;
        StoredKey key;
        byte[] iv;

        // Set by a successful fingerprint prompt; a key that needs the user allows one operation per prompt.
        internal bool Authorized;

        public static Cipher GetInstance(string transformation) =>
            transformation == "AES/CBC/PKCS7Padding" ? new Cipher() : throw new ArgumentException($"{transformation} not available");

        public void Init(CipherMode opmode, IKey key) => Init(opmode, key, null);

        /// <summary>
        /// This stub never throws KeyPermanentlyInvalidatedException. Android raises it here for a
        /// user-authenticated key after the enrolled biometrics change.
        /// </summary>
        public void Init(CipherMode opmode, IKey key, IAlgorithmParameterSpec @params)
        {
            var entry = ((AndroidKey)key).Entry;
            if (!entry.BlockModes.Contains("CBC") || !entry.Paddings.Contains("PKCS7Padding")) throw new CryptographicException("Incompatible block mode or padding");
            var given = (@params as IvParameterSpec)?.IV;
            if (opmode == CipherMode.DecryptMode && given == null) throw new CryptographicException("IV required when decrypting");
            (mode, this.key, iv, Authorized) = (opmode, entry, given ?? RandomNumberGenerator.GetBytes(16), false);
        }

        public byte[] GetIV() => (byte[])iv?.Clone();

        public byte[] DoFinal(byte[] input)
        {
            if (key.UserAuthentication && !Authorized) throw new IllegalBlockSizeException("Key user not authenticated");
            Authorized = false;
            using var aes = Aes.Create();
            aes.Key = Convert.FromBase64String(key.Key);
            if (mode == CipherMode.EncryptMode) return aes.EncryptCbc(input, iv, PaddingMode.PKCS7);
            if (input.Length % 16 != 0) throw new IllegalBlockSizeException("Input length not multiple of 16 bytes");
            try { return aes.DecryptCbc(input, iv, PaddingMode.PKCS7); }
            catch (CryptographicException e) { throw new BadPaddingException(e.Message); }
        }
    }
}

namespace Javax.Crypto.Spec
{
    public sealed class IvParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        public IvParameterSpec(byte[] iv) => IV = (byte[])(iv ?? throw new ArgumentNullException(nameof(iv), "IV missing")).Clone();
        internal byte[] IV { get; }
    }
}

namespace Android.Security.Keystore
{
    public static class KeyProperties { public const string KeyAlgorithmAes = "AES"; }

    [Flags]
    public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2 }
    public class KeyPermanentlyInvalidatedException : Exception { }

    public sealed class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        internal string Alias;
        internal string[] BlockModes = { }, Paddings = { };
        internal bool UserAuthenticationRequired;

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyGenParameterSpec spec = new KeyGenParameterSpec();
            /// <summary>
            /// The purposes argument is ignored, and Cipher.Init never checks it, so a key works
            /// for both modes. Android rejects a mode the key was not generated for.
            /// </summary>
            public Builder(string keystoreAlias, KeyStorePurpose purposes) => spec.Alias = keystoreAlias;
            public Builder SetBlockModes(params string[] blockModes) { spec.BlockModes = blockModes; return this; }
            public Builder SetEncryptionPaddings(params string[] paddings) { spec.Paddings = paddings; return this; }
            public Builder SetUserAuthenticationRequired(bool required) { spec.UserAuthenticationRequired = required; return this; }
            public KeyGenParameterSpec Build() => spec;
        }
    }
}

namespace AndroidX.Biometric
{
    /// <summary>What the device's finger does when a fingerprint prompt shows.</summary>
    public enum FingerResponse { Accept, Reject, Cancel }

    public sealed class BiometricManager : Java.Lang.Object
    {
        public const int BiometricSuccess = 0;
        public static BiometricManager From(Context context) => new BiometricManager();

        // This device has an enrolled finger.
        public int CanAuthenticate() => BiometricSuccess;
    }

    public sealed class BiometricPrompt : Java.Lang.Object
    {
        public const int ErrorNegativeButton = 13;

        /// <summary>The finger's answer to each prompt; set by the phone stand-in or a test.</summary>
        public static FingerResponse Finger { get; set; } = FingerResponse.Accept;
        readonly IExecutor executor;
        readonly AuthenticationCallback callback;

        public BiometricPrompt(FragmentActivity fragmentActivity, IExecutor executor, AuthenticationCallback callback)
        {
            // Only the activity is checked here, so a null executor or callback is accepted, while
            // AndroidX throws for each.
            _ = fragmentActivity ?? throw new ArgumentNullException(nameof(fragmentActivity));
            (this.executor, this.callback) = (executor, callback);
        }

        public void Authenticate(PromptInfo info) => Authenticate(info, null);

        /// <summary>
        /// Shows the prompt and lets the finger answer, the callback running on the executor: success (with the crypto
        /// object, its cipher now usable), a rejected finger, or the negative button.
        /// </summary>
        public void Authenticate(PromptInfo info, CryptoObject crypto)
        {
            var finger = Finger;
            Console.WriteLine($"[fingerprint] {info.Title}: {info.Subtitle} [{info.NegativeButtonText}] -> {finger.ToString().ToLowerInvariant()}");
            executor.Execute(() =>
            {
                if (finger == FingerResponse.Reject) callback.OnAuthenticationFailed();
                else if (finger == FingerResponse.Cancel) callback.OnAuthenticationError(ErrorNegativeButton, new Java.Lang.String(info.NegativeButtonText));
                else
                {
                    if (crypto != null) crypto.Cipher.Authorized = true;
                    callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto));
                }
            });
        }

        // The finger answers at once, so no prompt is left open to cancel.
        public void CancelAuthentication() { }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errorCode, Java.Lang.ICharSequence errString) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject cryptoObject) => CryptoObject = cryptoObject;
            public CryptoObject CryptoObject { get; }
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Cipher cipher) => Cipher = cipher;
            public Cipher Cipher { get; }
        }

        public sealed class PromptInfo : Java.Lang.Object
        {
            internal string Title, Subtitle, NegativeButtonText;

            public sealed class Builder : Java.Lang.Object
            {
                readonly PromptInfo info = new PromptInfo();
                bool credential;

                public Builder SetTitle(string title) { info.Title = title; return this; }
                public Builder SetSubtitle(string subtitle) { info.Subtitle = subtitle; return this; }
                /// <summary>
                /// The flag is dropped here. AndroidX keeps it in the prompt info as a hint for
                /// passive biometrics.
                /// </summary>
                public Builder SetConfirmationRequired(bool confirmationRequired) => this;
                public Builder SetDeviceCredentialAllowed(bool allowed) { credential = allowed; return this; }
                public Builder SetNegativeButtonText(string negativeButtonText) { info.NegativeButtonText = negativeButtonText; return this; }

                /// <summary>
                /// Allowing device credentials together with negative text passes here, whereas
                /// AndroidX's Build throws when negative text is set with device credentials
                /// allowed.
                /// </summary>
                public PromptInfo Build() =>
                    string.IsNullOrEmpty(info.Title) ? throw new ArgumentException("Title must be set and non-empty.")
                    : !credential && string.IsNullOrEmpty(info.NegativeButtonText) ? throw new ArgumentException("Negative text must be set and non-empty.")
                    : info;
            }
        }
    }
}
