using System.IO;
using System.Security.Cryptography;
using Splat;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Uploads one queued local file to its repository path, unless the server already holds the
    /// same content there, and records it as finalized.
    /// </summary>
    public class UploadFileTask : IWorkflowTask, IEnableLogger
    {
        private readonly Change _change;
        private readonly IDigitalVaultClient _client;
        private readonly IClientMetadataProvider _clientMetadata;
        private readonly IServerMetadataProvider _serverMetadata;
        private readonly ICloudFileVerifier _cloudFileVerifier;

        public UploadFileTask(Change change, IDigitalVaultClient client, IClientMetadataProvider clientMetadata,
            IServerMetadataProvider serverMetadata, ICloudFileVerifier cloudFileVerifier)
        {
            _change = change;
            _client = client;
            _clientMetadata = clientMetadata;
            _serverMetadata = serverMetadata;
            _cloudFileVerifier = cloudFileVerifier;
        }

        public async Task Execute(CancellationToken cancellationToken)
        {
            var upload = _change.ClientUpload;
            string checksum;
            using (var stream = new FileStream(upload.ClientPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                checksum = Convert.ToHexString(await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false));
                if (!await _cloudFileVerifier.IsInCloud(upload.ClientPath, checksum).ConfigureAwait(false))
                {
                    stream.Position = 0;
                    var repository = _serverMetadata.GetOrCreateRepositoryByName(upload.RepositoryName);
                    var response = await _client.UploadFile(repository.Name, repository.BatchETag, upload.ServerPath, stream, cancellationToken)
                        .ConfigureAwait(false);
                    await _serverMetadata.UpdateBatchETag(repository.Name, response.RepositoryETag).ConfigureAwait(false);
                    this.Log().Info($"UPLOAD: {upload.ClientPath} -> {repository.Name}{upload.ServerPath} ({upload.FileSize} bytes)");
                }
            }
            await _clientMetadata.FinalizeUpload(_change, checksum).ConfigureAwait(false);
        }
    }
}
