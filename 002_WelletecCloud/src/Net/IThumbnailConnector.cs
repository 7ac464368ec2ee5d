using System.IO;
namespace Welletec.Cloud.Net
{
    public interface IThumbnailConnector
    {
        /// <summary>The thumbnail of the file with the given content token, at the given size in pixels; null when there is none.</summary>
        Task<Stream> GetThumbnailAsync(string contentToken, uint size);
    }
}
