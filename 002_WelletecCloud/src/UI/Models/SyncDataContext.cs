/*
 * Holds the services that one signed-in user's sync needs and manages their lifetime. The
 * constructor stores the injected dependencies and sets the state to NoAccessToken. Initialize
 * opens the user's sync and repository databases, builds the metadata providers over them and
 * starts the file watcher, and Shutdown disposes those pieces and sets them to null. Members built
 * by Initialize are null before it runs and after Shutdown, so callers must keep that order.
 */
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Core.Data;
using Welletec.Cloud.Net;
using Welletec.CrossCutting;
namespace Welletec.Cloud.UI.Models
{
    public class SyncDataContext : ISetState<SyncStates>, IDataContext
    {
        public AppDataContext AppDataContext { get; }

        public AppStatus AppStatus { get; }

        public ClientStatus ClientStatus { get; }

        private readonly IBlacklistProvider _blacklistProvider;

        private readonly IHashingHelper _hashingHelper;

        private readonly AppSettings _appSettings;

        public IPlatform Platform { get; }

        public IDigitalVaultClient Client { get; }

        public SyncProgressProxy SyncProgressProxy { get; }

        public StateDelays StateDelays { get; }

        /// <summary>
        /// Recreated by Initialize and cleared by Shutdown; it holds the file-drop subscription.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();

        public IWatcher Watcher { get; }

        public IClientMetadataProvider ClientMetadata { get; private set; }

        public IServerMetadataProvider ServerMetadata { get; private set; }

        public ICloudFileVerifier CloudFileVerifier { get; private set; }

        public IPathMetadataProvider PathMetadataProvider { get; private set; }

        public IVirtualFilesystem VirtualFilesystem { get; private set; }

        public RepoDbProvider RepoDbProvider { get; private set; }

        public SyncDbProvider SyncDbProvider { get; private set; }

        public IFileConflictExtractor _fileConflictExtractor { get; private set; }

        public ISyncProgressService SyncProgress { get; }
        public SyncTriggers DefaultExitTrigger { get; } = SyncTriggers.Progress;

        /// <summary>
        /// Both subjects are replaced by Initialize, so observables returned by ObservablePaths or
        /// ObservableNotifyCloud before then stay attached to the earlier subjects.
        /// </summary>
        private Subject<string> _pathsForIconOverlay = new Subject<string>();

        private Subject<NotifyCloud> _notifyCloudSubject = new Subject<NotifyCloud>();

        private Database _repositoryDb;

        private Database _syncDb;

        private FileDropWaitingRoom _fileDropWaitingRoom;

        public IObservable<string> ObservablePaths()
        {
            return _pathsForIconOverlay.AsObservable();
        }

        public IObservable<NotifyCloud> ObservableNotifyCloud()
        {
            return _notifyCloudSubject.AsObservable();
        }

        public BacktrackMode BacktrackMode => AppStatus.BacktrackMode;

        public SyncDataContext(AppDataContext appDataContext, AppStatus appStatus, ClientStatus clientStatus,
            IPlatform platform, AppSettings settings, IDigitalVaultClient client,
            IBlacklistProvider blacklistProvider,
            IHashingHelper hashingHelper, IWatcher watcher, IVirtualFilesystem virtualFilesystem,
            ISyncProgressService syncProgress, IFileConflictExtractor fileConflictExtractor)
        {
            AppDataContext = appDataContext;
            ClientStatus = clientStatus;
            AppStatus = appStatus;
            Platform = platform;
            StateDelays = new StateDelays(settings);
            SyncProgress = syncProgress;
            SyncProgressProxy = new SyncProgressProxy(SyncProgress);

            _appSettings = settings;

            Client = client;

            _blacklistProvider = blacklistProvider;
            _hashingHelper = hashingHelper;
            Watcher = watcher;
            VirtualFilesystem = virtualFilesystem;
            _fileConflictExtractor = fileConflictExtractor;

            // Every new context starts in NoAccessToken until another state is set.
            SetState(SyncStates.NoAccessToken);
        }

        public void SetState(SyncStates state)
        {
            // Writes the state to both status objects so they stay in step.
            ClientStatus.CurrentSyncState = state;
            AppStatus.CurrentSyncState = state;
        }

        public CancellationToken LogInCancellationToken => AppStatus.LogInCancellationToken;

        public CancellationToken AppCancellationToken => AppStatus.AppCancellationToken;

        public async Task ClearAuthenticationDetails()
        {
            SyncProgress.ResetBindings();
            AppDataContext.AuthenticationDetails.Logout();
            // Local logout has already happened, and any failure deleting the server session is
            // swallowed, so signing out locally never depends on the server call.
            try
            {
                await AppDataContext.AuthenticatedSession.DeleteSession(CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        public async Task Initialize(string devicesPath, string root, IUpstreamLimitEnforcer syncLimits)
        {
            _subscriptions = new CompositeDisposable();

            var session = AppDataContext.AuthenticatedSession;

            // Each database name is generated from the root and the user identifier with a -sync
            // or -repo suffix.
            var syncDatabase = Database.GenerateDbFileName(root, session.UserIdentifier + "-sync");
            _syncDb = SyncDatabase.Create(syncDatabase);

            var repositoryDatabase = Database.GenerateDbFileName(root, session.UserIdentifier + "-repo");
            _repositoryDb = RepositoryDatabase.Create(repositoryDatabase);

            SyncDbProvider = new SyncDbProvider(_syncDb);
            RepoDbProvider = new RepoDbProvider(_repositoryDb);

            var clientInfo = AppDataContext.ClientInfo;
            var devicesFolder = new PathHelper.IsInstance(devicesPath);

            // Both providers are initialized before any metadata provider is built over them.
            await RepoDbProvider.Initialize().ConfigureAwait(false);
            await SyncDbProvider.Initialize().ConfigureAwait(false);

            var syncRootMetadataProvider = new SyncRootMetadataProvider(SyncDbProvider, devicesFolder, Platform);

            PathMetadataProvider = new PathMetadataProvider(syncRootMetadataProvider, RepoDbProvider,
                clientInfo, AppDataContext.NetworkConfig);

            // Fresh subjects replace any that a previous Shutdown completed and disposed.
            _pathsForIconOverlay = new Subject<string>();
            _notifyCloudSubject = new Subject<NotifyCloud>();
            var syncRootStatusCache = new SyncRootStatusCache(PathMetadataProvider,
                syncRootMetadataProvider, RepoDbProvider, devicesFolder, _pathsForIconOverlay,
                clientInfo.BackupRepositoryName, _notifyCloudSubject);

            _fileDropWaitingRoom = new FileDropWaitingRoom();

            // ClientMetadata shares the notify subject with SyncRootStatusCache and gets the
            // waiting room whose drops it later receives.
            ClientMetadata = new ClientMetadataProvider(SyncDbProvider, RepoDbProvider,
                SyncProgressProxy.SyncProgressObserver, devicesFolder, syncRootMetadataProvider, 
                PathMetadataProvider, clientInfo, AppDataContext.UserSettings, _appSettings, _hashingHelper, Platform,
                syncLimits, syncRootStatusCache, _fileDropWaitingRoom, _notifyCloudSubject);

            ServerMetadata = new ServerMetadataProvider(Client, RepoDbProvider,
                PathMetadataProvider,
                SyncProgressProxy.SyncProgressObserver, _blacklistProvider, clientInfo.BackupRepositoryName);


            // Built last because it needs both metadata providers.
            CloudFileVerifier = new CloudFileVerifier(Client, ClientMetadata, ServerMetadata);

            // Restarts the synced-state timer and clears the idle cycle count for the new session.
            StateDelays.Reset();

            // StartWatcher needs the waiting room created above.
            StartWatcher();

            // Each drop the waiting room releases is queued on ClientMetadata; Shutdown removes
            // this subscription.
            _subscriptions.Add(_fileDropWaitingRoom.Dropped.Subscribe(x =>
            {
                ClientMetadata.EnqueueFileDrop(x);
            }));

            SyncProgress.SyncingPhase = SyncingPhases.None;
        }

        public void Shutdown()
        {
            SyncProgress.SyncingPhase = SyncingPhases.None;
            // Clearing the subscriptions first stops file drops from reaching ClientMetadata
            // before it is disposed below.
            _subscriptions.Clear();

            _pathsForIconOverlay?.OnCompleted();
            _pathsForIconOverlay?.Dispose();
            _pathsForIconOverlay = null;

            _fileDropWaitingRoom?.Dispose();
            _fileDropWaitingRoom = null;

            ServerMetadata?.Dispose();
            ServerMetadata = null;

            ClientMetadata?.Dispose();
            ClientMetadata = null;

            // The providers are disposed before the Database objects they were built over.
            SyncDbProvider?.Dispose();
            SyncDbProvider = null;

            RepoDbProvider?.Dispose();
            RepoDbProvider = null;

            _repositoryDb?.Dispose();
            _repositoryDb = null;

            _syncDb?.Dispose();
            _syncDb = null;
        }

        public void StartWatcher()
        {
            // Disposes the waiting room's FileDropReceived, then the watcher starts and the room
            // subscribes to its Dropped stream. Calling this before Initialize or after Shutdown
            // throws, because the waiting room is null then.
            _fileDropWaitingRoom.FileDropReceived.Dispose();
            Watcher.Start();
            _fileDropWaitingRoom.Subscribe(Watcher.Dropped);
        }

        public ISyncServiceFactory CreateSyncServiceFactory()
        {
            // Hands the current providers to the factory, so it must be called between Initialize
            // and Shutdown.
            return new DesktopSyncServiceFactory(SyncDbProvider, RepoDbProvider,
                Client, ClientMetadata, ServerMetadata, VirtualFilesystem, AppDataContext.NetworkConfig,
                SyncProgressProxy.TransferProgressObserver, PathMetadataProvider,
                ClientStatus.SysTrayNotifications, _fileConflictExtractor, _hashingHelper);
        }
    }
}
