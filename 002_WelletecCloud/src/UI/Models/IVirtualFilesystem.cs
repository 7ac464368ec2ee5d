using System;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// The cloud-files virtualization of the sync folder: placeholders, hydration and the
    /// connection to the Windows cloud filter.
    /// </summary>
    public interface IVirtualFilesystem
    {
        bool IsInitialized { get; }

        bool Initialize(string rootPath, bool isLocalFileFolder);

        Task ReInitializeLocal();

        Task InitializeMetadataProxy(SyncDataContext syncDataContext, IHydrationService hydrationService, IDehydrationService dehydrationService);

        Task Start();

        Task ConectDisconnect(bool connect);

        Task UpdateBackingDataStore();

        Task Stop();

        Task LocalBackUpStop();

        Task UnsubscribeLocalFolder(string path);

        void IncludeExcludeFolder(string path, NotifyCloudAction notifyCloudAction);

        void StartCloudNotificationListener();

        void NotifyCacheContentReady(string checksum, bool ready = true);

        bool TryDehydrate(string absolutePath, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size, string guId);

        Task OnDemandCreateChild(string serverpath, string clientPath, string repoName);

        void ClearStaleRegistryEntry();
    }
}
