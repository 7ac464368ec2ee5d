namespace Welletec.Cloud.Abstractions
{
    public interface IFileDownloader
    {
        /// <summary>Downloads a file of the vault, trying each host in turn, into the downloads folder.</summary>
        Task<string> DownloadFile(string fileUrl, List<Uri> hosts);
    }
}
