namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Tells whether the server already holds a local file's content.
    /// </summary>
    public interface ICloudFileVerifier
    {
        Task<bool> IsInCloud(string clientPath, string checksum);
    }
}
