/*
 * Encrypts and decrypts strings with AES-GCM, using a key that PBKDF2 derives from a passphrase.
 * The output is a fixed prefix followed by Base64 of salt, nonce, tag and ciphertext. Encrypt
 * writes all four parts into one buffer through span slices, and Decrypt slices the same offsets
 * back out, so both methods depend on the same constants and layout. Both log only the exception
 * type and return null when the cryptographic step fails.
 */
using Welletec.Cloud.Tools;
using Splat;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welletec.Cloud.SharedModel.Services
{
    public class CryptoProvider : ICryptoProvider, IEnableLogger
    {
        /// <summary>
        /// Marks values produced by Encrypt; Decrypt turns away any text that lacks it.
        /// </summary>
        private readonly string _prefix = "VD263:";
        private const int SaltSize = 16;
        private const int NonceSize = 12; 
        private const int TagSize = 16;
        /// <summary>
        /// PBKDF2 iteration count. Changing it, the salt size or the hash changes the derived key,
        /// so text encrypted earlier no longer decrypts.
        /// </summary>
        private const int Iterations = 600000;
        private static readonly HashAlgorithmName HashAlgorithm = HashAlgorithmName.SHA256;

        public string Encrypt(string plainText, string key)
        {
            // Null or empty text, or a null or empty key, is returned unchanged instead of being
            // encrypted.
            if (string.IsNullOrEmpty(plainText) || string.IsNullOrEmpty(key))
            {
                return plainText;
            }

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            // Layout is salt(16) | nonce(12) | tag(16) | ciphertext, and the ciphertext has the
            // plaintext's length. A 5-byte plaintext gives a 49-byte buffer, whose Base64 is 68
            // characters, so the result is 74 characters with the prefix.
            byte[] combined = new byte[SaltSize + NonceSize + TagSize + plainBytes.Length];
            Span<byte> span = combined.AsSpan();

            var salt = span[..SaltSize];
            var nonce = span.Slice(SaltSize, NonceSize);
            var tag = span.Slice(SaltSize + NonceSize, TagSize);
            var cipherBytes = span[(SaltSize + NonceSize + TagSize)..];

            // A fresh random salt and nonce on each call means encrypting the same text twice
            // gives different output.
            RandomNumberGenerator.Fill(salt);
            RandomNumberGenerator.Fill(nonce);

            // 32 bytes gives an AES-256 key. The salt is stored in the output so Decrypt can
            // derive the same key.
            byte[] derivedKey = Rfc2898DeriveBytes.Pbkdf2(key, salt, Iterations, HashAlgorithm, 32);

            try
            {
                using (var aesGcm = new AesGcm(derivedKey, 16))
                {
                    // Writes the ciphertext and the 16-byte authentication tag straight into their
                    // slices of combined.
                    aesGcm.Encrypt(nonce, plainBytes, cipherBytes, tag);
                }

                string base64Cipher = Convert.ToBase64String(combined);
                return _prefix + base64Cipher;
            }
            catch (Exception ex)
            {
                // Safely log only the exception type, not the exception itself to prevent leaking sensitive execution data
                this.Log().Error($"Encryption failed for VD263 data. Exception Type: {ex.GetType().Name}");
                return null;
            }
            finally
            {
                // Clears the derived key from memory on both the success and the failure path.
                CryptographicOperations.ZeroMemory(derivedKey);
            }
        }

        /// <summary>
        /// Decrypts a ciphertext encrypted by VD263 token store.
        /// </summary>
        /// <param name="cipherText">Text to decrypt.</param>
        /// <param name="key">Key to use while deciding.</param>
        /// <returns>returns decrypted token or return null on failure (and log eerror message)</returns>
        public string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(key))
            {
                return cipherText;
            }

            // Text without the prefix is not treated as ciphertext; it is logged at info level and
            // yields null.
            if (!cipherText.StartsWith(_prefix))
            {
                // This is expected for legacy tokens during migration. Log as Info, not Error.
                this.Log().Info("Legacy token format detected. Expected during migration. Forcing re-login.");
                return null;
            }

            byte[] combined = Convert.FromBase64String(cipherText.Substring(_prefix.Length));
            int minSize = SaltSize + NonceSize + TagSize;

            // Fewer than 44 bytes cannot hold salt, nonce and tag. Exactly 44 bytes means the
            // plaintext was empty, and it decrypts to an empty string.
            if (combined.Length < minSize)
            {
                return null; // Grace to invalid/truncated data
            }


            ReadOnlySpan<byte> span = combined.AsSpan();

            var salt = span[..SaltSize];
            var nonce = span.Slice(SaltSize, NonceSize);
            var tag = span.Slice(SaltSize + NonceSize, TagSize);
            var cipherBytes = span[(SaltSize + NonceSize + TagSize)..];

            byte[] derivedKey = Rfc2898DeriveBytes.Pbkdf2(key, salt, Iterations, HashAlgorithm, 32);

            try
            {
                byte[] plainBytes = new byte[cipherBytes.Length];
                using (var aesGcm = new AesGcm(derivedKey, 16))
                {
                    // A wrong key or any altered byte fails the tag check and throws, and the
                    // catch turns that into null.
                    aesGcm.Decrypt(nonce, cipherBytes, tag, plainBytes);
                }
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (Exception ex)
            {
                // AEAD Tag mismatch (tampering) or decryption failure
                this.Log().Error($"Decryption failed for VD263 data. Exception Type: {ex.GetType().Name}");
                return null;
            }
            finally
            {
                CryptographicOperations.ZeroMemory(derivedKey);
            }
        }

    }
}
