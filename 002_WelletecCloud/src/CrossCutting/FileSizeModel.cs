using System.IO;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// A file found while measuring a folder: its path, size in bytes and attributes.
    /// </summary>
    public class FileSizeModel
    {
        public FileSizeModel(string filePath, long fileSize, FileAttributes attributes)
        {
            FilePath = filePath;
            FileSize = fileSize;
            Attributes = attributes;
        }

        public string FilePath { get; }

        public long FileSize { get; }

        public FileAttributes Attributes { get; }
    }
}
