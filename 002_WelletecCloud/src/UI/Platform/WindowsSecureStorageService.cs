/*
 * Keeps tokens in the credential store in encrypted form. Text is encrypted by the device
 * protector before being written under a target name derived from the storage type, and it is
 * decrypted after being read back. Load and Save log their failures and do not throw, so callers
 * see null or a silent no-op instead of an exception. Clear walks every storage type and deletes
 * each entry, gathering failures into one logged aggregate.
 */
using Welletec.Cloud.Net;
using Splat;
using System;

namespace Welletec.Cloud.UI.Platform
{
    public class WindowsSecureStorageService : ISecureStorageService, IEnableLogger
    {
        private readonly ICredentialStore _credentialStore;
        private readonly IDeviceProtector _deviceProtector;

        public WindowsSecureStorageService(
            ICredentialStore credentialStore, IDeviceProtector deviceProtector)
        {
            _credentialStore = credentialStore;
            _deviceProtector = deviceProtector;   
        }

        public string Load(SecureStorageType secureStorageType)
        {
            try
            {
                string targetName = Welletec.Cloud.Net.STypeExtensions.ToValue(secureStorageType);
                var encryptedBlob = _credentialStore.Read(targetName);
                // A missing entry gives null without calling the protector; whatever Unprotect
                // returns, null included, is passed straight through.
                return encryptedBlob != null ? _deviceProtector.Unprotect(encryptedBlob) : null;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failure loading Secure Storage.");
                return null;
            }
        }

        public void MigrateSettingsToVault(string refreshToken, string dvToken, string nabToken)
        {
            // All three tokens must be present, otherwise none is saved; because Save catches its
            // own errors, a failure on one token does not stop the next.
            if (string.IsNullOrEmpty(refreshToken) || string.IsNullOrEmpty(dvToken) || string.IsNullOrEmpty(nabToken))
                return;

            { this.Save(refreshToken, SecureStorageType.V8RefreshToken); }
            { this.Save(dvToken, SecureStorageType.V8DVToken); }
            { this.Save(nabToken, SecureStorageType.V8NabToken); }
        }

        public void Save(string plainText, SecureStorageType secureStorageType)
        {
            // Null or empty text returns early, leaving any stored entry unchanged.
            if (string.IsNullOrEmpty(plainText))
                return;
            try
            {
                var encryptedBlob = _deviceProtector.Protect(plainText);
                string targetName = Welletec.Cloud.Net.STypeExtensions.ToValue(secureStorageType);
                // WindowsCredentialStore zeroes the array it is given, so encryptedBlob must not
                // be reused after this call.
                _credentialStore.Write(targetName, encryptedBlob);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failure saving Secure Storage.");
            }
        }

        public void Clear()
        {
            System.Collections.Generic.List<System.Exception> errors = null!;

            // Iterate through all known storage types to ensure a full sweep
            foreach (var type in Enum.GetValues<SecureStorageType>())
            {
                try
                {
                    // This converts the enum to its target name string
                    string targetName = Welletec.Cloud.Net.STypeExtensions.ToValue(type);
                    _credentialStore.Delete(targetName);
                }
                catch (Exception e)
                {
                    // Collect failures so one permission error doesn't stop the whole clear
                    errors ??= new System.Collections.Generic.List<System.Exception>();
                    // Each failure is wrapped with the enum member name, so the logged aggregate
                    // shows which key could not be deleted.
                    errors.Add(new System.Exception($"Failed to delete key: {type}", e));
                }
            }

            // If a token failed to delete, log all collected failures.
            if (errors?.Count > 0)
            {
                var aggregate = new AggregateException("Failure deleting Secure Storage.", errors);
                this.Log().Error(aggregate, aggregate.Message);
            }
        }
    }
}
