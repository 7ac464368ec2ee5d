using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Welletec.Cloud.UI.Platform
{
    /// <summary>
    /// Encrypts with DPAPI for the current user, adding entropy derived from hardware identifiers.
    /// Ciphertext then only decrypts for the same user on a machine that reports the same
    /// identifiers.
    /// </summary>
    internal class HardwareDpapiProvider : IDeviceProtector
    {
        /// <summary>
        /// Computed once per instance. If the hardware values read differently later, earlier
        /// ciphertext no longer decrypts.
        /// </summary>
        private readonly byte[] _entropy;

        public HardwareDpapiProvider()
        {
            _entropy = GenerateHardwareEntropy();
        }

        public byte[] Protect(string clearText)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(clearText), _entropy, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Returns null instead of throwing when decryption fails, for example under another user
        /// or with different entropy.
        /// </summary>
        public string Unprotect(byte[] cipherData)
        {
            try
            {
                var data = ProtectedData.Unprotect(cipherData, _entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private byte[] GenerateHardwareEntropy()
        {
            var values = new List<string>
            {
                GetWmiValue("Win32_ComputerSystemProduct", "UUID"),
                GetWmiValue("Win32_BIOS", "SerialNumber"),
                GetWmiValue("Win32_Processor", "ProcessorId")
            };

            // Filter out junk/fake values commonly found on whitebox PCs
            var validValues = values.Where(v => !IsFake(v));
            // Order and presence matter: the seed is UUID, serial and processor id joined by "|".
            // A value dropped as fake or unreadable changes the seed and so the key.
            var seed = string.Join("|", validValues);

            // If literally everything fails, use a fallback seed to ensure app doesn't crash, 
            // though data won't be portable.
            if (string.IsNullOrWhiteSpace(seed)) seed = "WMI_FAIL_Seed";

            // Hash the stable "Seed" to create a consistent 32-byte key
            return SHA256.HashData(Encoding.UTF8.GetBytes(seed));
        }

        /// <summary>
        /// Returns the first row's trimmed property, or an empty string when there are no rows, the
        /// value is null, or the query fails.
        /// </summary>
        private string GetWmiValue(string table, string property, string where = "")
        {
            // Try-Catch here for individual queries
            try
            {
                string query = $"SELECT {property} FROM {table}";
                if (!string.IsNullOrEmpty(where)) query += $" WHERE {where}";

                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (var col in searcher.Get())
                    {
                        // .Net might throw if the WMI class exists but the property is missing/empty
                        return col[property]?.ToString()?.Trim() ?? "";
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
            return "";
        }

        private bool IsFake(string val)
        {
            if (string.IsNullOrWhiteSpace(val)) return true;
            // Ignore common placeholders
            string[] fakes = { "none", "to be filled", "default", "0000000", "unknown" };
            // A case-insensitive substring match, so any value containing a placeholder, such as
            // "Unknown-123", is discarded.
            return fakes.Any(f => val.ToLower().Contains(f));
        }
    }
}
