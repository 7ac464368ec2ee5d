using Microsoft.Win32;

namespace Welletec.Cloud.Abstractions
{
    public static class RegUtil
    {
        /// <summary>
        /// Reads a value under the hive; null when the key or the value is missing.
        /// </summary>
        /// <param name="use64BitView">Read the 64-bit registry view instead of the process's own.</param>
        public static object GetValue(RegistryHive hive, string subKey, string name, bool use64BitView)
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, use64BitView ? RegistryView.Registry64 : RegistryView.Default);
            using var key = baseKey.OpenSubKey(subKey);
            return key?.GetValue(name);
        }
    }
}
