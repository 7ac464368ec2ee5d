/*
 * Manages the sync roots of the virtual file system. It registers a root with the cloud sync
 * provider, registers the thumbnail COM server for cloud roots, and connects or disconnects the
 * engine's transfer callbacks. The callback center is resolved from Splat's Locator on first need
 * and shared by every method. Initialize must run before Start, which reads the root path and
 * local flag that Initialize stores, and InitializeMetadataProxy must run before any method that
 * reads the app data context. IsInitialized gates dehydration and placeholder writes.
 */
using Welletec.Cloud.Core;
using Serilog;
using Splat;
using Welletec.CrossCutting;
using System;
using System.IO;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.CloudSyncEngine;
using Welletec.Cloud.SharedModel.CloudSyncEngine.Helpers;

namespace Welletec.Cloud.UI.Models
{
    internal sealed class VirtualFilesystem : IEnableLogger, IVirtualFilesystem, IDataStoreConsumer
    {
        /// <summary>
        /// Attribute bit that TryDehydrate tests to choose the pinned path.
        /// </summary>
        private const FileAttributes FileAttributePinned = (FileAttributes)0x80000;
        /// <summary>
        /// Three separate locks, so registration, dehydration and placeholder writes each run one
        /// at a time without blocking the others.
        /// </summary>
        object _lockreg = new object();
        object dehydrateLock = new object();
        object writePlaceholderLock = new object();
        public bool IsInitialized { get; private set; }
        ICloudSyncProvider _cloudEngineProvider;
        ICloudSyncCallbackCenter _cloudEngineCallbackCenter;
        Welletec.Cloud.Core.IClientMetadataProvider _clientMetadata;
        AppDataContext _appDataContext;
        SyncDataContext _syncDataContext;
        private string _rootPath;
        bool _isLocalPath;

        public VirtualFilesystem(ICloudSyncProvider cloudEngineProvider)
        {
            _cloudEngineProvider = cloudEngineProvider;
            this.Log().Info("Virtual Filesystem #{0} instantiated", GetHashCode());
        }

        /// <summary>
        /// Registers the root under the lock and returns that result. For cloud roots it also
        /// registers ThumbnailProvider, and any error there is swallowed so that the registration
        /// result is still returned.
        /// </summary>
        public bool Initialize(string rootPath, bool isLocalFileFolder)
        {
            _rootPath = rootPath;
            _isLocalPath = isLocalFileFolder;
            bool registered = false;
            lock (_lockreg)
            {
                registered = _cloudEngineProvider.Register(rootPath, isLocalFileFolder);

            }
            // if it is local file folder we dont need to register the thumbnail provider
            if (isLocalFileFolder)
            {
                return registered;
            }

            try
            {
                CseComServer comServer = new CseComServer();
                comServer.UnregisterClassObject();
                comServer.RegisterClass<ThumbnailProvider>();
                // The registry handler is written, under this root's sync root id, only when no
                // handler for ThumbnailProvider's GUID exists yet.
                if (!RegistryHelper.IsHandlerRegistered(typeof(ThumbnailProvider).GUID))
                {
                    RegistryHelper.RegisterHandler(_cloudEngineProvider.FetchSyncRootId(rootPath),
                        "ThumbnailProvider", typeof(ThumbnailProvider).GUID);
                }
            }
            catch (Exception)
            {
                return registered;
            }
            return registered;
        }

        /// <summary>
        /// Reconnects every local path the callback center knows: each path is cleaned, registered
        /// as local and started. Initialize overwrites the root path and local flag on each pass,
        /// so each Start connects the path just initialized, and afterwards the fields hold the
        /// last path.
        /// </summary>
        async Task IVirtualFilesystem.ReInitializeLocal()
        {
            if (_cloudEngineCallbackCenter == null)
                _cloudEngineCallbackCenter = Locator.Current.GetService<ICloudSyncCallbackCenter>();
            this.Log().Info("entered ReInitializeLocal");
            var localfullPaths = await _cloudEngineCallbackCenter.GetConnectionLocalKeyPaths().ConfigureAwait(false);
            foreach (var path in localfullPaths)
            {
                this.Log().Info("ReInitializeLocal path:" + path);
                await _cloudEngineCallbackCenter.CleanCloudSyncEngine(path).ConfigureAwait(false);
                Initialize(path, true);
                await Start().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Only stores the contexts; nothing is awaited.
        /// </summary>
        public async Task InitializeMetadataProxy(SyncDataContext syncDataContext, IHydrationService hydrationService, IDehydrationService dehydrationService)
        {
            _syncDataContext = syncDataContext;
            _appDataContext = syncDataContext.AppDataContext;
            _clientMetadata = syncDataContext.ClientMetadata;
        }

        /// <summary>
        /// Uses the root path and local flag from the most recent Initialize.
        /// </summary>
        public async Task Start()
        {
            if (_cloudEngineCallbackCenter == null)
                _cloudEngineCallbackCenter = Locator.Current.GetService<ICloudSyncCallbackCenter>();
            if (VirtualizationPathCache.AddToCache(_rootPath))
                await _cloudEngineCallbackCenter.ConnectTransferCallbacks(_rootPath, _isLocalPath).ConfigureAwait(false);
        }

        /// <summary>
        /// Does nothing until the callback center has been resolved. On connect, each cloud path is
        /// cleaned and reconnected; a path that contains the devices folder path is passed as not
        /// local, and any other path as local. With a devices folder of D:\Cloud\Devices, for
        /// example, D:\Cloud\Devices\PC passes false; the test is a case-sensitive substring match.
        /// </summary>
        async Task IVirtualFilesystem.ConectDisconnect(bool connect)
        {
            if (_cloudEngineCallbackCenter == null)
                return;

            if (connect)
            {
                var cloudFullPaths = await _cloudEngineCallbackCenter.GetConnectionKeyPaths().ConfigureAwait(false);
                foreach (var path in cloudFullPaths)
                {
                    await _cloudEngineCallbackCenter.CleanCloudSyncEngine(path).ConfigureAwait(false);
                    await _cloudEngineCallbackCenter.ConnectTransferCallbacks(path, !path.Contains(_appDataContext.UserSettings.DevicesFolderPath)).ConfigureAwait(false);
                }
            }
            else
            {
                await _cloudEngineCallbackCenter.DisconnectTransferCallbacks().ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Serves IDataStoreConsumer; unlike the interface version below, it does not check the app
        /// data context for null and does not set IsInitialized.
        /// </summary>
        private Task UpdateBackingDataStore()
        {
            if (_cloudEngineCallbackCenter == null)
                _cloudEngineCallbackCenter = Locator.Current.GetService<ICloudSyncCallbackCenter>();
            return _cloudEngineCallbackCenter.CreateReposAndRootFolders(_appDataContext.UserSettings.DevicesFolderPath, _appDataContext.ClientInfo.BackupRepositoryName);
        }

        /// <summary>
        /// Needs the callback center already resolved by an earlier call such as Start.
        /// </summary>
        public void NotifyCacheContentReady(string checksum, bool ready = true)
        {
            _cloudEngineCallbackCenter.NotifyCacheContentReady(checksum, ready);
        }

        /// <summary>
        /// Returns a completed task until InitializeMetadataProxy has supplied the context.
        /// IsInitialized turns true only while it is still false and only when the root path
        /// contains the devices folder path, for example a root of D:\Cloud\Devices; once true, it
        /// stays true until Stop.
        /// </summary>
        Task IVirtualFilesystem.UpdateBackingDataStore()
        {
            if (_appDataContext == null)
                return Task.CompletedTask;
            if (_cloudEngineCallbackCenter == null)
                _cloudEngineCallbackCenter = Locator.Current.GetService<ICloudSyncCallbackCenter>();
            Task t = _cloudEngineCallbackCenter.CreateReposAndRootFolders(_appDataContext.UserSettings.DevicesFolderPath, _appDataContext.ClientInfo.BackupRepositoryName);
            if (_appDataContext != null && !IsInitialized)
            {
                IsInitialized = _rootPath.Contains(_appDataContext.UserSettings.DevicesFolderPath) ? true : false;
            }
            return t;
        }

        Task IDataStoreConsumer.UpdateBackingDataStore()
        {
            return UpdateBackingDataStore();
        }

        /// <summary>
        /// Returns at once unless initialized. The flag is cleared before anything is awaited, so a
        /// call that arrives during teardown returns early. The devices folder is closed by its
        /// last path segment, then disconnected, unregistered and cleaned, and finally the path
        /// cache is cleared.
        /// </summary>
        async Task IVirtualFilesystem.Stop()
        {
            if (!IsInitialized)
            {
                return;
            }
            this.Log().Debug("Virtualization Stop - start");
            IsInitialized = false;
            if (_cloudEngineCallbackCenter == null)
                return;

            var folderName = _appDataContext.UserSettings.DevicesFolderPath;
            _syncDataContext.Platform.CloseFolder(System.IO.Path.GetFileName(folderName));
            await _cloudEngineCallbackCenter.DisconnectTransferCallbackForLocalPath(folderName).ConfigureAwait(false);
            _cloudEngineProvider.UnRegister(new System.Collections.Generic.List<string>() { folderName });
            await _cloudEngineCallbackCenter.CleanCloudSyncEngine(_appDataContext.UserSettings.DevicesFolderPath).ConfigureAwait(false);
            VirtualizationPathCache.ClearCache();
            this.Log().Debug("Virtualization Stop - end");
        }
        IDisposable _notifyCloudDisposable;
        bool _isNotificationStarted = false;
        /// <summary>
        /// Ends the cloud notification subscription and resets its flag so
        /// StartCloudNotificationListener can subscribe again; this happens even when the callback
        /// center was never resolved. Each local path is then disconnected one by one, and all of
        /// them are unregistered in one call.
        /// </summary>
        async Task IVirtualFilesystem.LocalBackUpStop()
        {
            this.Log().Debug("Virtualization LocalBackUpStop - start");

            if (_notifyCloudDisposable != null)
            {
                _notifyCloudDisposable.Dispose();
            }
            _isNotificationStarted = false;

            if (_cloudEngineCallbackCenter == null)
                return;

            var localFullpaths = await _cloudEngineCallbackCenter.GetConnectionLocalKeyPaths().ConfigureAwait(false);
            foreach (var path in localFullpaths)
            {
                await _cloudEngineCallbackCenter.DisconnectTransferCallbackForLocalPath(path).ConfigureAwait(false);
            }
            _cloudEngineProvider.UnRegister(localFullpaths);
            VirtualizationPathCache.ClearCache();
            this.Log().Debug("Virtualization LocalBackUpStop - end");
        }

        /// <summary>
        /// Acts only on paths that were in the cache. The cache entry is removed even when the
        /// callback center is not yet resolved, and in that case nothing else happens.
        /// </summary>
        async Task IVirtualFilesystem.UnsubscribeLocalFolder(string path)
        {
            if (!VirtualizationPathCache.RemoveFromCache(path))
            {
                return;
            }
            if (_cloudEngineCallbackCenter != null)
            {
                await _cloudEngineCallbackCenter.DisconnectTransferCallbackForLocalPath(path).ConfigureAwait(false);
                _cloudEngineProvider.UnRegister(new System.Collections.Generic.List<string>() { path });
                await _cloudEngineCallbackCenter.CleanCloudSyncEngine(path).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing before the callback center is resolved.
        /// </summary>
        public void IncludeExcludeFolder(string path, NotifyCloudAction notifyCloudAction)
        {
            _cloudEngineCallbackCenter?.NotifyCloudRequest(new Core.NotifyCloud(path, notifyCloudAction));
        }

        /// <summary>
        /// The flag stops a second call from adding a second subscription. Synchronize makes the
        /// observable deliver one item at a time, so this subscription never enters
        /// NotifyCloudRequest concurrently.
        /// </summary>
        public void StartCloudNotificationListener()
        {
            if (_isNotificationStarted)
                return;
            _notifyCloudDisposable = _syncDataContext.ObservableNotifyCloud().Synchronize().Subscribe(item => _cloudEngineCallbackCenter.NotifyCloudRequest(item));
            _isNotificationStarted = true;
        }


        /// <summary>
        /// Returns false when not initialized, when the file is missing, or when dehydration
        /// throws. A pinned file is dehydrated with true as the last argument. Otherwise the file
        /// is dehydrated with false only if its local write or access time is older than the one
        /// given, for example a local write time of 10:00 against 11:00. If neither applies, a
        /// hydrate request is sent and true is returned.
        /// </summary>
        public bool TryDehydrate(string absolutePath, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size, string guId)
        {
            if (!IsInitialized)
                return false;
            lock (dehydrateLock)
            {
                bool status = false;
                FileInfo fileInfo = new FileInfo(absolutePath);
                if (fileInfo.Exists == false)
                {
                    return false;
                }

                try
                {
                    status = true;

                    if ((fileInfo.Attributes & FileAttributePinned) != 0)
                    {
                        status = _cloudEngineCallbackCenter.DehydateFile(fileInfo.FullName, guId, creationTime, lastAccessTime, lastWriteTime, size, true);
                    }
                    else if (fileInfo.LastWriteTime < lastWriteTime || fileInfo.LastAccessTime < lastAccessTime)
                    {
                        status = _cloudEngineCallbackCenter.DehydateFile(fileInfo.FullName, guId, creationTime, lastAccessTime, lastWriteTime, size, false);
                    }
                    else
                    {
                    _cloudEngineCallbackCenter.NotifyCloudRequest(new Core.NotifyCloud(absolutePath, NotifyCloudAction.Hydrate));
                    }

                    return status;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Returns false when not initialized or when the callback center throws, and the exception
        /// is logged.
        /// </summary>
        public bool TryWritePlaceholderInfo(string absolutePath, string guid, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, long size)
        {
            if (!IsInitialized)
                return false;
            lock (writePlaceholderLock)
            {
                bool status = false;
                try
                {
                    status = _cloudEngineCallbackCenter.NotifyToWritePlaceHolder(absolutePath, guid, creationTime, lastAccessTime, lastWriteTime, changeTime, size);
                }
                catch (Exception ex)
                {
                    this.Log().Error($"Failed to dehydrate {ex}");
                }

                return status;
            }
        }

        /// <summary>
        /// Like the other direct calls, this needs the callback center resolved first.
        /// </summary>
        public async Task OnDemandCreateChild(string serverpath, string clientPath, string repoName)
        {
            await _cloudEngineCallbackCenter.OnDemandCreateChild(serverpath, clientPath, repoName).ConfigureAwait(false);
        }

        public void ClearStaleRegistryEntry()
        {
            _cloudEngineProvider.ClearStaleRegistryEntry();
        }
    }
}
