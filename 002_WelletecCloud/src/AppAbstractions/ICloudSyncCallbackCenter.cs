using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Connects sync roots to the cloud files engine, answers its callbacks and applies per-item
    /// requests to placeholders.
    /// </summary>
    public interface ICloudSyncCallbackCenter
    {
        Task ConnectTransferCallbacks(string path, bool isLocalPath);

        Task DisconnectTransferCallbacks();

        Task DisconnectTransferCallbackForLocalPath(string path);

        Task<List<string>> GetConnectionKeyPaths();

        Task<List<string>> GetConnectionLocalKeyPaths();

        Task CleanCloudSyncEngine(string path);

        void NotifyCacheContentReady(string checksum, bool ready = true);

        bool NotifyToWritePlaceHolder(string absolutePath, string guid, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size);

        bool DehydateFile(string clientPath, string guId, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, long size, bool isPinned);

        Task CreateReposAndRootFolders(string path, string currentDeviceName);

        void NotifyCloudRequest(NotifyCloud notifyCloudRequest);

        Task OnDemandCreateChild(string serverpath, string clientPath, string repoName);
    }
}
