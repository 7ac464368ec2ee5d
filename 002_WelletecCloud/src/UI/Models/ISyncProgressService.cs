using DynamicData;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Progress of the sync as the toolbar shows it: transfers, remaining time and syncing phase.
    /// </summary>
    public interface ISyncProgressService : ISyncProgressBase
    {
        SourceList<ITransferProgress> RecentlyChangedItems { get; }

        double CurrentProgress { get; }

        int CurrentTransfers { get; }

        int TotalTransfers { get; }

        int RemainingDownloads { get; }

        double RemainingDownloadSeconds { get; }

        double RemainingTransferSeconds { get; }

        SyncingPhases SyncingPhase { get; set; }

        void ResetBindings();
    }
}
