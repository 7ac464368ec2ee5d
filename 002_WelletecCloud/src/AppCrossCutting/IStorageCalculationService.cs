using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Works out the sizes of the folders offered for backup.
    /// </summary>
    public interface IStorageCalculationService
    {
        /// <summary>
        /// Loads the folder trees in <paramref name="files"/> and, once the device is set up, measures
        /// the selected folders.
        /// </summary>
        Task<StorageCalculationResult> PrecalculateSizes(bool isDeviceAddingCompleted, object files, CancellationToken cancellationToken);

        /// <summary>
        /// New sizes per folder path for the measured files; null when there are none.
        /// </summary>
        ConcurrentDictionary<string, long> UpdateDirectorySizes(List<FileSizeModel> fileSizes);

        /// <summary>
        /// Result of <see cref="PrecalculateSizes"/>. A null <see cref="PrecalculatedSizes"/> means no
        /// sizes were worked out; <see cref="RecalculateSizes"/> asks the caller to measure again.
        /// </summary>
        public class StorageCalculationResult
        {
            public ConcurrentDictionary<string, long> PrecalculatedSizes { get; set; }

            public List<FileDropped> FilesSelectedForBackup { get; set; } = new List<FileDropped>();

            public long TotalBytes { get; set; }

            public bool? IsLoaded { get; set; }

            public bool RecalculateSizes { get; set; }
        }
    }
}
