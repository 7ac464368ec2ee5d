using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Queued work of a sync cycle. A null upload or download count means the report carries no
    /// figures of that kind.
    /// </summary>
    public interface ISyncProgressBase
    {
        IList<string> QueuedUploadFiles { get; set; }

        IDictionary<string, long> UploadCollection { get; set; }

        int? QueuedUploads { get; set; }

        long? QueuedUploadBytes { get; set; }

        int? QueuedDownloads { get; set; }

        long? QueuedDownloadBytes { get; set; }

        int QueuedFileCount { get; set; }
    }
}
