using Welletec.Cloud.Core;
using Welletec.Cloud.Core.SyncStatusServer;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The status server on the named pipe "welletec.sync.status": a request line holds a local
    /// path, the answer is "synced", "pending" or "none".
    /// </summary>
    public class SyncStatusServer
    {
        public const string PipeName = "welletec.sync.status";

        public static SyncStatusServer StatusServer { get; } = new SyncStatusServer();

        public IStatusServer Create()
        {
            return new PipeStatusServer();
        }

        private class PipeStatusServer : IStatusServer
        {
            private IPipeServer _pipeServer;
            private IClientMetadataProvider _clientMetadata;

            public void Start(IClientMetadataProvider clientMetadata)
            {
                _clientMetadata = clientMetadata;
                _pipeServer = PipeServerFactory.Create(PipeName, 1024, 64, 2, Answer);
                _pipeServer.Start();
            }

            private string Answer(string path)
            {
                var clientMetadata = _clientMetadata;
                if (clientMetadata == null || string.IsNullOrWhiteSpace(path))
                {
                    return "none";
                }
                var inRoot = clientMetadata.GetSyncRoots(r => r.Active
                    && (string.Equals(r.Path, path, StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith(r.TerminatedPath, StringComparison.OrdinalIgnoreCase))).Any();
                if (!inRoot)
                {
                    return "none";
                }
                var pending = clientMetadata.GetAllChanges(UI.Models.ChangeType.ClientUpload)
                    .Any(c => c.GetChangePath().StartsWith(path, StringComparison.OrdinalIgnoreCase));
                return pending ? "pending" : "synced";
            }

            public void Dispose()
            {
                _pipeServer?.Stop();
                _pipeServer?.Dispose();
                _pipeServer = null;
                _clientMetadata = null;
            }
        }
    }
}
