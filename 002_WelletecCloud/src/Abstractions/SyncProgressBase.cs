using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A snapshot of the queued work of a sync cycle.
    /// </summary>
    public class SyncProgressBase : ISyncProgressBase
    {
        public SyncProgressBase(IList<string> queuedUploadFiles, IDictionary<string, long> uploadCollection, int? queuedUploads,
            long? queuedUploadBytes, int? queuedDownloads, long? queuedDownloadBytes, int queuedFileCount)
        {
            QueuedUploadFiles = queuedUploadFiles;
            UploadCollection = uploadCollection;
            QueuedUploads = queuedUploads;
            QueuedUploadBytes = queuedUploadBytes;
            QueuedDownloads = queuedDownloads;
            QueuedDownloadBytes = queuedDownloadBytes;
            QueuedFileCount = queuedFileCount;
        }

        public IList<string> QueuedUploadFiles { get; set; }

        public IDictionary<string, long> UploadCollection { get; set; }

        public int? QueuedUploads { get; set; }

        public long? QueuedUploadBytes { get; set; }

        public int? QueuedDownloads { get; set; }

        public long? QueuedDownloadBytes { get; set; }

        public int QueuedFileCount { get; set; }
    }
}
