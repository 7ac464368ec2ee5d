using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Core
{
    /// <summary>
    /// A request to the Cloud Files engine about one local item.
    /// </summary>
    public class NotifyCloud
    {
        public string Path { get; }

        public NotifyCloudAction Action { get; }

        /// <summary>
        /// The server item, for requests that recreate a placeholder.
        /// </summary>
        public Command Command { get; set; }

        public string RepoName { get; set; }

        /// <summary>
        /// Where the item was moved to, for requests that undo a move.
        /// </summary>
        public string NewPath { get; set; }

        /// <summary>
        /// True when the item is a server item known by <see cref="Guid"/> rather than by path.
        /// </summary>
        public bool IsRemote { get; set; }

        public Guid Guid { get; set; }

        public NotifyCloud(string path, NotifyCloudAction action)
        {
            Path = path;
            Action = action;
        }
    }
}
