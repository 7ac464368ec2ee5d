using Newtonsoft.Json;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Pinned hashes of one domain and when they expire.</summary>
    public class SecureDomain
    {
        [JsonConstructor]
        public SecureDomain(string domain, IEnumerable<string> hashes, DateTime expiresUtc)
        {
            Domain = domain;
            Hashes = hashes.ToList();
            ExpiresUtc = expiresUtc;
        }

        public SecureDomain(string domain, IEnumerable<string> hashes, TimeSpan maxAge)
            : this(domain, hashes, DateTime.UtcNow.Add(maxAge))
        {
        }

        [JsonProperty("domain")]
        public string Domain { get; }

        [JsonProperty("hashes")]
        public List<string> Hashes { get; }

        [JsonProperty("expiresUtc")]
        public DateTime ExpiresUtc { get; }

        [JsonIgnore]
        public bool IsExpired => ExpiresUtc <= DateTime.UtcNow;

        public bool Matches(string hostname) =>
            string.Equals(hostname, Domain, StringComparison.OrdinalIgnoreCase)
            || (Domain.StartsWith("*.") && hostname.EndsWith(Domain.Substring(1), StringComparison.OrdinalIgnoreCase));
    }
}
