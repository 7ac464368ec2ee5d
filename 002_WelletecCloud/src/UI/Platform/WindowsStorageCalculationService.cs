/*
 * Prepares directory trees for the backup selection screen. While a device is still being added,
 * it only loads every directory's descendants, in parallel, and reports them as loaded. Once
 * adding is complete, it walks directories one at a time and loads each one. Directories that have
 * at least one checked file get their size computed from the backup helper, excluding folders the
 * user deselected.
 */
using NLog;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using Splat;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Welletec.Cloud.UI.ViewModels.DirectoryViewModelHelpers;

namespace Welletec.Cloud.UI.Platform
{
    public class WindowsStorageCalculationService : IStorageCalculationService, IEnableLogger
    {
        public async Task<IStorageCalculationService.StorageCalculationResult> PrecalculateSizes(bool isDeviceAddingCompleted, object files, CancellationToken cancellationToken)
        {
            // Anything other than an ObservableCollection of DirectoryViewModel, including null,
            // is rejected with this exception.
            if (files is not ObservableCollection<DirectoryViewModel> directories)
                throw new ArgumentNullException(nameof(files), "Files list is null.");

            // RecalculateSizes is set on both return paths; IsLoaded is set only on the early
            // parallel path.
            var result = new IStorageCalculationService.StorageCalculationResult { RecalculateSizes = true };
            try
            {
                if (!isDeviceAddingCompleted)
                {
                    Parallel.ForEach(directories, directory =>
                    {
                        // Cancellation skips remaining directories without throwing, yet the early
                        // path still reports IsLoaded as true.
                        if (cancellationToken.IsCancellationRequested)
                            return;

                        directory.LoadDescendants(deep: true, cancellationToken: cancellationToken);
                    });
                    result.IsLoaded = true;
                    return result;
                }

                foreach (var directory in directories)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    directory.LoadDescendants(deep: true, cancellationToken: cancellationToken);
                    
                    // Skips size work when nothing beneath this directory is checked.
                    if (!directory.Files.Flatten(f => f.IsChecked == true, f => f.Path).Any())
                        continue;

                    // Selections entries whose value is false name folders the user excluded, and
                    // these are left out of the size calculation.
                    var deselectedFolders = directory.Selections
                        .Where(kv => !kv.Value)
                        .Select(kv => kv.Key)
                        .ToHashSet();

                    var backupSizes= await DirectoryHelpers.GetBackupDirectorySizeAsync(directory.Path, deselectedFolders);
                    await directory.CalculateDirectorySize(backupSizes);
                }

            }
            finally
            {
                // Logged in finally, so it appears even when loading or size calculation throws.
                this.Log().Debug($"What to backup screen loading end: {DateTime.Now} ");
            }

            return result;
        }
        /// <summary>
        /// Returns null and ignores its input.
        /// </summary>
        public ConcurrentDictionary<string, long> UpdateDirectorySizes(List<FileSizeModel> fileSizes)
        {
            return null;
        }
    }
}
