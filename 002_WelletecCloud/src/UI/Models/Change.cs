using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// One queued change: a local file to upload or move, or server content to bring down.
    /// </summary>
    public class Change
    {
        public ChangeType Type { get; set; }

        public ClientUpload ClientUpload { get; set; }

        public DownstreamChanges ServerDownstreamChanges { get; set; }

        public DateTime Queued { get; set; } = DateTime.UtcNow;

        public string GetChangePath()
        {
            return ClientUpload?.ClientPath
                ?? ServerDownstreamChanges?.RepositoryCommands.Select(c => c.Item2.ServerPath).FirstOrDefault();
        }

        public override string ToString()
        {
            return $"{Type} {GetChangePath()}";
        }
    }
}
