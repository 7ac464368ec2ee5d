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
    }
}
