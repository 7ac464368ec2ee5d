namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// A local file to upload.
    /// </summary>
    public class ClientUpload
    {
        public string ClientPath { get; set; }

        public long FileSize { get; set; }

        public DateTime LastWriteTimeUtc { get; set; }

        public string RepositoryName { get; set; }

        public string ServerPath { get; set; }

        /// <summary>
        /// Set for a move: the path the file had before.
        /// </summary>
        public string OldClientPath { get; set; }

        /// <summary>
        /// Set for a move: the server path the file was backed up to under its old path.
        /// </summary>
        public string OldServerPath { get; set; }
    }
}
