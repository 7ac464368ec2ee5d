using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Server items with one content (one checksum) to bring down.
    /// </summary>
    public class DownstreamChanges
    {
        public string Checksum { get; set; }

        public List<(Repository, Command)> RepositoryCommands { get; set; } = new List<(Repository, Command)>();
    }
}
