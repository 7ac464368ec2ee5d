using System.Collections.Concurrent;
using System.Text;
using Welletec.Cloud.UI.Platform;

namespace Welletec.Cloud.Tests
{
    /// <summary>The Windows Credential Manager (the host), kept in memory.</summary>
    public class MemoryCredentialStore : ICredentialStore
    {
        private readonly ConcurrentDictionary<string, byte[]> _store = new();

        public byte[] Read(string targetName) => _store.TryGetValue(targetName, out var data) ? data : null;

        public void Write(string targetName, byte[] data) => _store[targetName] = data;

        public void Delete(string targetName) => _store.TryRemove(targetName, out _);
    }

    /// <summary>DPAPI (the host) without the encryption.</summary>
    public class PlainDeviceProtector : IDeviceProtector
    {
        public byte[] Protect(string clearText) => clearText == null ? null : Encoding.UTF8.GetBytes(clearText);

        public string Unprotect(byte[] cipherData) => cipherData == null ? null : Encoding.UTF8.GetString(cipherData);
    }
}
