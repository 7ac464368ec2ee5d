using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Folder names that are never offered for backup: exact names and name prefixes.
    /// </summary>
    public class FolderExclusions
    {
        public List<string> Items { get; set; } = new List<string>();

        public List<string> ItemsStartWith { get; set; } = new List<string>();
    }
}
