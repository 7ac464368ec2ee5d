using Welletec.Cloud.Core;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Answers other processes (shell extensions) asking for the sync status of a path.
    /// </summary>
    public interface IStatusServer : IDisposable
    {
        void Start(IClientMetadataProvider clientMetadata);
    }
}
