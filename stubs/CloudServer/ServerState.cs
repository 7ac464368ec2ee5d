// Stand-in for the service's servers: the in-memory state every route reads and changes.
namespace Welletec.Stubs.CloudServer
{
    public class ServerState
    {
        public const int MaxMembers = 6;
        public const int MaxNodesInNode = 10000;

        public object Sync { get; } = new object();
        public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> TokenOwners { get; } = new Dictionary<string, string>();
        public List<string> ApmEvents { get; } = new List<string>();

        /// <summary>Version the update manifest offers; the installer route serves a file for it.</summary>
        public string UpdateVersion { get; set; } = "1.0.0.0";
        public string LatestMandatoryVersion { get; set; } = "0.0.0.0";

        /// <summary>Version of the terms and conditions currently in force.</summary>
        public string TermsVersion { get; set; } = "1";

        /// <summary>Plans on sale: code, name, storage in bytes, monthly price, members allowed.</summary>
        public List<Plan> Plans { get; } = new List<Plan>
        {
            new Plan("CONTACTS", "Contacts only", 0, 0m, false),
            new Plan("CLOUD_5GB", "5 GB", 5L * 1024 * 1024 * 1024, 0m, true),
            new Plan("CLOUD_500GB", "500 GB", 500L * 1024 * 1024 * 1024, 5.99m, true),
            new Plan("CLOUD_UNLIMITED", "Unlimited", long.MaxValue, 19.99m, true)
        };

        public Account GetOrCreateAccount(string userId)
        {
            if (!Accounts.TryGetValue(userId, out var account))
            {
                account = new Account(userId) { PlanCode = "CLOUD_5GB" };
                Accounts[userId] = account;
            }

            return account;
        }

        public string IssueToken(string prefix, string userId)
        {
            var token = $"{prefix}-{Guid.NewGuid():N}";
            TokenOwners[token] = userId;
            return token;
        }

        public Plan FindPlan(string code) => Plans.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
    }

    public record Plan(string Code, string Name, long StorageBytes, decimal MonthlyPrice, bool AllowsMembers);

    public class Account
    {
        public Account(string userId)
        {
            UserId = userId;
            Nickname = userId;
        }

        public string UserId { get; }
        public string PlanCode { get; set; }
        public string Email { get; set; }
        public string Nickname { get; set; }
        public long? ArchivedUsage { get; set; }
        public string AcceptedTermsVersion { get; set; }
        /// <summary>Beta features switched on for the account, handed out with its properties.</summary>
        public List<string> BetaFeatures { get; } = new List<string> { "Backtrack", "PlanSelection", "UserManagement" };
        public List<MemberEntry> Members { get; } = new List<MemberEntry>();
        public List<MemberEntry> WirelessLines { get; } = new List<MemberEntry>();
        public string PreferencesJson { get; set; } = "{\"repositories\":[]}";
        public Dictionary<string, Repo> Repos { get; } = new Dictionary<string, Repo>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, BacktrackJob> Jobs { get; } = new Dictionary<string, BacktrackJob>();

        public long Usage => Repos.Values.Sum(r => r.Usage);
    }

    public class MemberEntry
    {
        public string UserId { get; set; }
        public string AccountType { get; set; }
        public string DisplayName { get; set; }
        public string InviteStatus { get; set; }
    }

    /// <summary>A repository (device) of the vault: folders, and files with every stored version.</summary>
    public class Repo
    {
        public string Name { get; set; }
        public Dictionary<string, string> Attributes { get; set; } = new Dictionary<string, string>();
        public string ETag { get; set; } = NewETag();
        public Dictionary<string, Dictionary<string, string>> Folders { get; } = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal) { ["/"] = new Dictionary<string, string>() };
        public Dictionary<string, DateTime> FoldersCreated { get; } = new Dictionary<string, DateTime>(StringComparer.Ordinal);
        public Dictionary<string, List<FileVersion>> Files { get; } = new Dictionary<string, List<FileVersion>>(StringComparer.Ordinal);
        public List<DateTime> ChangeTimes { get; } = new List<DateTime>();
        public DateTime? LastBacktrack { get; set; }
        public DateTime? LastRestoreTo { get; set; }

        public long Usage => Files.Values.Select(v => v.Last()).Where(v => v.Content != null).Sum(v => (long)v.Content.Length);

        public static string NewETag() => Guid.NewGuid().ToString("N");

        public void Touch()
        {
            ETag = NewETag();
            ChangeTimes.Add(DateTime.UtcNow);
        }
    }

    /// <summary>One stored state of a file; a null content marks a deletion.</summary>
    public record FileVersion(string ContentToken, byte[] Content, DateTime StoredUtc);

    public class BacktrackJob
    {
        public string JobId { get; set; }
        public string Repository { get; set; }
        public string Status { get; set; }
    }
}
