using System.Collections;
using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>The pinned domains; a host that is not listed passes.</summary>
    public class SecureDomains : IEnumerable<SecureDomain>
    {
        private readonly List<SecureDomain> _domains;

        public SecureDomains(IEnumerable<SecureDomain> domains)
        {
            _domains = domains?.ToList() ?? new List<SecureDomain>();
        }

        public static explicit operator SecureDomains(List<SecureDomain> domains) => new SecureDomains(domains);

        public static SecureDomains FromJson(string json) =>
            new SecureDomains(string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<List<SecureDomain>>(json));

        public string ToJson() => JsonConvert.SerializeObject(_domains);

        public bool AnyExpired() => _domains.Any(d => d.IsExpired);

        public void RemoveExpiredHashes() => _domains.RemoveAll(d => d.IsExpired);

        public bool Verify(string hostname, string hash)
        {
            var domains = _domains.Where(d => d.Matches(hostname)).ToList();
            return domains.Count == 0 || domains.Any(d => d.Hashes.Contains(hash));
        }

        public IEnumerator<SecureDomain> GetEnumerator() => _domains.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
