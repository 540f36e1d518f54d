/*
 * Builds AES/CBC/PKCS7 ciphers for a biometric prompt, using a key in the Android keystore that
 * requires user authentication. CreateCipher fetches the key, or generates it on first use, then
 * sets the cipher up in one of two ways. For encryption the cipher picks its own IV. For
 * decryption it uses the IV last stored through SaveIv in app preferences, so that IV must come
 * from the cipher that encrypted the data. If the keystore reports the key permanently
 * invalidated, the entry is deleted and the cipher is rebuilt once with a new key.
 */
using System;
using Android.Security.Keystore;
using Android.Util;
using Java.Security;
using Java.Security.Spec;
using Javax.Crypto;
using Javax.Crypto.Spec;
using Xamarin.Essentials;
using BiometricPrompt = AndroidX.Biometric.BiometricPrompt;

namespace Scope.MLog.Installer.Droid
{
    public class BiometricsCryptoHelper
    {
        private static readonly string CRYPTO_KEY_FOR_BIOMETRICS_KEYSTORE_KEY = "CRYPTO_KEY_FOR_BIOMETRICS";
        private static readonly string LAST_USED_IV_FOR_BIOMETRICS_SHARED_PREF_KEY = "LAST_USED_CIPHER_IV_FOR_BIOMETRICS";
        private static readonly string KEYSTORE_NAME = "AndroidKeyStore";
        private static readonly string KEY_ALGORITHM = "AES";
        private static readonly string BLOCK_MODE = "CBC";
        private static readonly string ENCRYPTION_PADDING = "PKCS7Padding";
        /// <summary>
        /// Composes "AES/CBC/PKCS7Padding"; the block mode and padding must match the ones
        /// CreateKey allows on the key, or cipher initialisation fails.
        /// </summary>
        private static readonly string TRANSFORMATION = $"{KEY_ALGORITHM}/{BLOCK_MODE}/{ENCRYPTION_PADDING}";

        private readonly KeyStore _keystore;

        public BiometricsCryptoHelper()
        {
            this._keystore = Java.Security.KeyStore.GetInstance(KEYSTORE_NAME);
            // The AndroidKeyStore must be loaded before use; it takes no stream or password, hence
            // null.
            this._keystore.Load(null);
        }

        public BiometricPrompt.CryptoObject BuildCryptoObject(CipherMode cipherMode = CipherMode.EncryptMode)
        {
            var cipher = CreateCipher(cipherMode: cipherMode);

            return new BiometricPrompt.CryptoObject(cipher);
        }

        public Cipher CreateCipher(bool retry = true, CipherMode cipherMode = CipherMode.EncryptMode)
        {
            IKey secretKey = GetKey();
            Cipher cipher = Cipher.GetInstance(TRANSFORMATION);

            try
            {
                // No IV is passed in encrypt mode, so the cipher generates one; it has to be saved
                // with SaveIv for later decryption.
                if (cipherMode == CipherMode.EncryptMode)
                    cipher.Init(cipherMode, secretKey);
                else
                {
                    // Returns null when no IV was ever saved.
                    byte[] iv = GetLastIv();
                    cipher.Init(cipherMode, secretKey, new IvParameterSpec(iv));
                }

            }
            catch (Android.Security.Keystore.KeyPermanentlyInvalidatedException e)
            {
                Log.Debug("BiometricsCryptoHelper", "The key was invalidated, creating a new key.");
                // Removing the entry makes the next GetKey generate a fresh key, so data encrypted
                // with the old key can no longer be decrypted.
                this._keystore.DeleteEntry(CRYPTO_KEY_FOR_BIOMETRICS_KEYSTORE_KEY);
                if (retry)
                {
                    // Passing false limits the rebuild to a single attempt, so a key that keeps
                    // being invalidated throws instead of recursing forever. The rebuilt cipher
                    // keeps the requested mode.
                    cipher = this.CreateCipher(false, cipherMode);
                }
                else
                {
                    throw new Exception("Could not create the cipher for biometrics authentication.", e);
                }
            }

            return cipher;
        }

        private IKey GetKey()
        {
            // The key is created lazily the first time a cipher is requested.
            if (!_keystore.IsKeyEntry(CRYPTO_KEY_FOR_BIOMETRICS_KEYSTORE_KEY))
            {
                this.CreateKey();
            }

            var secretKey = _keystore.GetKey(CRYPTO_KEY_FOR_BIOMETRICS_KEYSTORE_KEY, null);

            return secretKey;
        }

        private void CreateKey()
        {
            KeyGenerator keyGenerator = KeyGenerator.GetInstance(KeyProperties.KeyAlgorithmAes, KEYSTORE_NAME);

            // Restricts the key to CBC with PKCS7 and to both purposes, and requires user
            // authentication before it can be used.
            KeyGenParameterSpec keyGenParameterSpec = new KeyGenParameterSpec.Builder(CRYPTO_KEY_FOR_BIOMETRICS_KEYSTORE_KEY,
                                        KeyStorePurpose.Encrypt | KeyStorePurpose.Decrypt)
                                .SetBlockModes(BLOCK_MODE)
                                .SetEncryptionPaddings(ENCRYPTION_PADDING)
                                .SetUserAuthenticationRequired(true)

                                .Build();

            keyGenerator.Init(keyGenParameterSpec);
            keyGenerator.GenerateKey();

            Log.Debug("BiometricsCryptoHelper", "New key created for biometrics authentication.");
        }

        public static void SaveIv(byte[] iv)
        {
            // Preferences hold strings, so the IV is stored as Base64; each call overwrites the
            // previously saved IV.
            Xamarin.Essentials.Preferences.Set(LAST_USED_IV_FOR_BIOMETRICS_SHARED_PREF_KEY, Convert.ToBase64String(iv));
        }


        private byte[] GetLastIv()
        {
            string ivString = Xamarin.Essentials.Preferences.Get(LAST_USED_IV_FOR_BIOMETRICS_SHARED_PREF_KEY, null);
            if (ivString != null)
                return Convert.FromBase64String(ivString);

            return null;
        }
    }
}
