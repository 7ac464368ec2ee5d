using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The list of recent files with their per-file transfer state.
    /// </summary>
    public interface IFileLevelProgressService
    {
        ReadOnlyObservableCollection<DisplayProgress> UploadCollection { get; }

        DateTimeOffset DateTimeOffsetRecordsFromDays { get; }

        int ItemCount { get; }

        bool IsLoaded { get; }

        bool AnyItemFailed { get; set; }

        DisplayProgress FirstInProgressItem { get; set; }

        Task Initialize();

        void UnInitialize();

        void ActivateFinalizeListener();

        void DeactivateFinalizeListener();

        Task LoadUploadedFiles();
    }
}
