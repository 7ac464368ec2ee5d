/*
 * Checks server certificates against pinned SHA-256 hashes for each host. A validator is built
 * either from a pin list, grouped by domain with its lifetime capped at one day, or from the
 * JSON-stored pins with expired hashes removed; ToCache writes its pins back. Enable installs
 * Valid as the process-wide ServicePointManager callback, and removes it when disabled, when no
 * domains exist or in developer mode. Valid rejects any certificate with policy errors and
 * otherwise asks SecureDomains whether the host accepts the certificate's hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Platform;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Models
{
    public class KeyPinningValidator
    {
        private static readonly KeyPinningSettings Settings = new KeyPinningSettings();
        private readonly SecureDomains _secureDomains;

        protected KeyPinningValidator(SecureDomains secureDomains)
        {
            _secureDomains = secureDomains;
            HasSecureDomainsAvailable = secureDomains.Any();
        }

        public bool HasSecureDomainsAvailable { get; }

        public static KeyPinningValidator From(IKeyPinning keyPinning)
        {
            // The lifetime is capped at 86400 seconds, one day: a MaxAge of 604800 gives 86400,
            // and a null keyPinning gives zero.
            var maxAge = Math.Min(keyPinning?.MaxAge ?? 0, 86400);
            var seconds = TimeSpan.FromSeconds(maxAge);
            var pins = keyPinning?.Pins ?? Enumerable.Empty<IKeyPin>().ToArray();
            // Pins that share a domain merge, so two pins for the same host give one SecureDomain
            // holding both hashes.
            var secureDomains = (SecureDomains)
                pins.GroupBy(x => x.Domain)
                    .Select(x => new SecureDomain(x.Key, x.Select(y => y.Value), seconds))
                    .ToList();
            var keyPinningValidator = new KeyPinningValidator(secureDomains);
            keyPinningValidator.Enable(keyPinningValidator.HasSecureDomainsAvailable);
            return keyPinningValidator;
        }

        public static KeyPinningValidator FromCache()
        {
            var secureDomains = SecureDomains.FromJson(Settings.SerializedPins);
            // Expired hashes are removed before the constructor computes
            // HasSecureDomainsAvailable.
            secureDomains.RemoveExpiredHashes();

            var keyPinningValidator = new KeyPinningValidator(secureDomains);
            keyPinningValidator.Enable(keyPinningValidator.HasSecureDomainsAvailable);
            return keyPinningValidator;
        }

        public void Enable(bool enable = true)
        {
            enable = enable && !IsDeveloperModeActive();
            // The callback is static, so it covers every request in the process and the last
            // validator to call Enable wins; null restores the default validation.
            ServicePointManager.ServerCertificateValidationCallback = enable ? new RemoteCertificateValidationCallback(Valid) : null;
        }

        private bool IsDeveloperModeActive()
        {
            var isDeveloperModeActive = false;
            // Developer mode is on only when the SHA-256 of the variable's UTF-8 bytes equals
            // DeveloperHash; an unset or empty SDDEBUG leaves it off.
            var sddebugValue = Environment.GetEnvironmentVariable("SDDEBUG") ?? "";
            if (!string.IsNullOrEmpty(sddebugValue))
            {
                using var sha256 = SHA256.Create();
                var computed = sha256.ComputeHash(Encoding.UTF8.GetBytes(sddebugValue!));
                isDeveloperModeActive = DeveloperHash.SequenceEqual(computed);
            }
            return isDeveloperModeActive;
        }

        private static readonly byte[] DeveloperHash = new byte[32];

        public void ToCache()
        {
            Settings.SerializedPins = _secureDomains.ToJson();
        }

        public bool Valid(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The host name is taken from the request that raised the callback.
            var hostname = ((HttpWebRequest) sender).Host;
            return Valid(hostname, certificate, sslPolicyErrors);
        }

        public bool Valid(string hostname, X509Certificate certificate, SslPolicyErrors sslPolicyErrors)
        {
            // Any policy error fails validation before pins are checked, so pinning adds to the
            // standard chain checks rather than replacing them.
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                return false;
            }

            // The hash comes from the presented certificate alone, not from other chain elements.
            var expectedHash = GenerateSha256Pin(certificate);
            return _secureDomains.Verify(hostname, expectedHash);
        }

        private static string GenerateSha256Pin(X509Certificate certificate)
        {
            using var cert = new X509Certificate2(certificate);
            return CertificateHashBuilder.BuildHashForPublicKey(SHA256.Create(), cert);
        }

        private X509Certificate2 SelfSignedCertificate(X509Chain chain)
        {
            foreach (var element in chain.ChainElements)
            {
                if (element.Certificate.SubjectName.Name != element.Certificate.IssuerName.Name) continue;
                return element.Certificate;
            }

            throw new Exception("Self-signed certificate not found.");
        }

        public bool HasExpiredPins()
        {
            return _secureDomains.AnyExpired();
        }

        private class LegacyKeyPinningSettings
        {
            private readonly ISettings _settings = new CrossSettingsWrapper<LegacyKeyPinningSettings>(CrossSettings.Current);

            public string SerializedPins
            {
                get => _settings.GetValueOrDefault(nameof(SerializedPins), "");
                internal set => _settings.AddOrUpdateValue(nameof(SerializedPins), value);
            }
        }

        /// <summary>
        /// Loaded once into the static Settings instance. Each set saves the JSON settings at once,
        /// so ToCache persists the pins without a separate save.
        /// </summary>
        private class KeyPinningSettings
        {
            private readonly JsonKeyPinningSettings JsonKeyPinningSettings;

            public KeyPinningSettings()
            {
                JsonKeyPinningSettings = JsonSettingsManager.LoadSettings(typeof(JsonKeyPinningSettings)) as JsonKeyPinningSettings;
            }

            public string SerializedPins
            {
                get => JsonKeyPinningSettings.SerializedPins;
                set
                {
                    JsonKeyPinningSettings.SerializedPins = value;
                    JsonSettingsManager.SaveSettings(JsonKeyPinningSettings);
                }
            }
        }
    }
}
