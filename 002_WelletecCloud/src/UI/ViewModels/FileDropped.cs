using System.IO;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// A file or folder the user dropped to be backed up.
    /// </summary>
    public class FileDropped
    {
        public FileDropped(string filePath, FileAttributes attributes)
        {
            Path = filePath;
            Attributes = attributes;
        }

        public string Path { get; }

        public FileAttributes Attributes { get; }

        /// <summary>
        /// Set for a rename: the path the file had before.
        /// </summary>
        public string OldPath { get; init; }
    }
}
