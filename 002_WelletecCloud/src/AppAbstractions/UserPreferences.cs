using Newtonsoft.Json;
using Welletec.Cloud.Data;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Preferences the service keeps for the user, with the clients (per machine) that use the account.</summary>
    public class UserPreferences
    {
        [JsonProperty("repositories")]
        public List<ClientRepository> Repositories { get; set; } = new List<ClientRepository>();
    }
}
