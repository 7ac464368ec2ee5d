/*
 * Drives the screen where the user picks folders to back up and sees how much storage the
 * selection needs. The constructor starts InitializeAsync, which builds the StorageViewModel, the
 * commands and the plan subscriptions. When the view loads, OnLoadedAsync loads default locations
 * and precalculates sizes through IStorageCalculationService. Folder clicks and select-all
 * recompute required storage through GetSize, ComputeAsync and the size caches, while SyncIsDirty
 * tracks which folders differ from their first-seen state. BackUpAsync saves and closes the
 * screen, and OnDeactivate cancels pending work. Most methods dereference _storageVM, so they rely
 * on InitializeAsync having assigned it first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.SharedModel.ViewModels;
using Serilog.Events;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Helpers;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;
using Welletec.Cloud.SharedModel;
using Welletec.CrossCutting;
using Splat;
using Newtonsoft.Json;

namespace Welletec.Cloud.UI.ViewModels
{
    public class WhatToBackupViewModel : AbstractBackupViewModel, IEnableMetricsEventManager, IEnableLogger
    {
        #region Members

        #region PrecalculatedSizes property region

        /// <summary>
        /// Folder size updates occur in an async task
        /// This dictionary holds calculated folder sizes, even for nodes
        /// which are in the tree view, but have not yet been loaded.
        /// Homogeneous to a dictionary full path to folder size
        /// </summary>
        public ConcurrentDictionary<string, long> PrecalculatedSizes { get; private set; }

        #endregion

        #region NewlySelectedFolders property region

        /// <summary>
        /// Contains newly selected folders, makes it simple to compute them
        /// </summary>
        protected ConcurrentDictionary<DirectoryViewModel, bool> NewlySelectedFolders { get; }

        #endregion

        /// <summary>
        /// Holds the constructor's InitializeAsync subscription. OnDeactivate clears and disposes
        /// it, so OnNext is no longer delivered after the screen closes.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly AppDataContext _context;
        private readonly IWindowViewManager _windowViewManager;
        private readonly IStoragePlanProvider _planProvider;
        private readonly IDevicesHelper _devicesHelper;
        private readonly IStorageCalculationService _storageCalculationService;
        private readonly BackupCustomizationParams _backupParams;
        /// <summary>
        /// Stays null until InitializeAsync assigns it. Storage, SelectAllChange, GetSize,
        /// OnTreeviewItemClick and OnLoadedAsync all dereference it.
        /// </summary>
        private StorageViewModel _storageVM = null;
        private OverrageViewModel _overrageViewModel = null;

        /// <summary>
        /// _filesCount and _requiredStorage keep the totals from the last calculation. BackUpAsync
        /// reports them in the BackupSummary metric without recomputing them.
        /// </summary>
        private int _filesCount;
        private long _requiredStorage;
        /// <summary>
        /// Cancelled in OnDeactivate. Its token goes to PrecalculateSizes so that work can stop
        /// once the screen is gone.
        /// </summary>
        private CancellationTokenSource _windowClosedTokenSource;
        private bool _didCaptureRowAndColumn;
        private bool _selectAll;
        private bool _isSelectingAllDone;

        /// <summary>
        /// Both button labels depend on the device state: an already-ready device gets cancel/save
        /// texts, and onboarding gets the wizard's back/start texts.
        /// </summary>
        public string CancelBackButtonText => _context.ClientStatus.DeviceStatus.IsReady() ? Strings.OnboardingCustomizeYourBackupCancelText : Strings.OnBackupWizardButtonBack;
        public string StartbackupSaveButtonText => _context.ClientStatus.DeviceStatus.IsReady() ? Strings.BackupDirectorySaveButtonText : Strings.OnBackupWizardButtonStart;

        private string _pcName = null;
        private string _selectAllHeader = null;
        private bool _isDirty = false;
        private bool _isLoading = false;
        private bool _isLoaded = false;
        /// <summary>
        /// Set at the end of InitializeAsync, once the storage view model and commands exist.
        /// </summary>
        private ManualResetEvent _loadedResetEvent = new ManualResetEvent(false);
        #endregion

        #region Constructor

        public WhatToBackupViewModel(

            SyncDataContext syncDataContext,
            OverrageViewModel overrageViewModel,
            IWindowViewManager windowViewManager,
            IStoragePlanProvider planProvider,
            IDevicesHelper devicesHelper,
            IStorageCalculationService storageCalculationService,
            BackupCustomizationParams backupParams,
            IVirtualFileProvider virtualFileProvider)
             : base(syncDataContext, virtualFileProvider)
        {
            _context = syncDataContext.AppDataContext;
            _overrageViewModel = overrageViewModel;
            _windowViewManager = windowViewManager;
            _planProvider = planProvider;
            _devicesHelper = devicesHelper;
            // Registers this screen as the overrage view model's ParentWindow.
            _overrageViewModel.ParentWindow = this;
            _storageCalculationService = storageCalculationService;
            _backupParams = backupParams;
            _windowClosedTokenSource = new CancellationTokenSource();

            SelectAllHeader = Strings.BackupScreenSelectAll;
            PrecalculatedSizes = new ConcurrentDictionary<string, long>();
            NewlySelectedFolders = new ConcurrentDictionary<DirectoryViewModel, bool>();

            // Runs before any size is computed for this screen.
            DirectoryHelpers.ClearCaches();

            this.Log().Debug($"What to backup screen loading start: {DateTime.Now} ");

            // Runs InitializeAsync through an observable. Its completion is observed on the main
            // thread scheduler and routed to the empty OnNext, and the subscription is tied to
            // _subscriptions so deactivation ends it.
            Observable.FromAsync(InitializeAsync)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(n => OnNext())
                .DisposeWith(_subscriptions);
        }

        #endregion

        #region Events

        /// <summary>
        /// Marks this screen as the onboarding DROP_SCREEN and starts the SetBackupFolders event.
        /// If the user leaves here, onboarding metrics point at this screen. BackUpAsync removes
        /// DROP_SCREEN on success.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();
            IMetricsEventInfo onboardInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
            this.GetOrCreateStartEventInfo(MetricsEvent.OnBoardingSetBackupFolders);
            onboardInfo.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingSetBackupFolders.Name));
            onboardInfo.SetOnBoardScreens(onboardInfo.CurrentScreen, MetricsEvent.OnBoardingSetBackupFolders.Name);
        }

        /// <summary>
        /// The header text and IsDirty are updated first on the calling thread. A background task
        /// then checks or unchecks every enabled root in Files, each root on its own task. The
        /// finally block clears IsCalculating and sets IsSelectingAllDone even when a root fails;
        /// errors are only logged.
        /// </summary>
        private async void SelectAllChange()
        {
            this.Log().Debug($"Select all folders on back up screen start: {DateTime.Now} ");

            if (SelectAll)
            {
                SelectAllHeader = Strings.BackupScreenDeselectAll;
                IsDirty = true;
            }
            else
            {
                IsDirty = false;
                SelectAllHeader = Strings.BackupScreenSelectAll;
            }

            RaisePropertyChanged(nameof(SelectAllHeader));

            // The thread which actually does the job of selecting and deselecting each folder
            await Task.Run(async () =>
            {
                try
                {
                    _storageVM.IsCalculating = true;
                    // Disabled roots are left as they are, but their Size still counts in the
                    // total summed afterwards.
                    await Task.WhenAll(Files.Where(x => x.IsEnabled).Select(item => Task.Run(async () =>
                    {
                        // Required storage is not calculated per item here. The total is assigned
                        // once, after every item has finished.
                        item.SetIsChecked(SelectAll, includeChildren: true, isFileBackupEnabled: false, calculateRequiredStorage: false, calculateAvailableStorage: true, baseEnabledState: false);
                        // Sizes are computed only when selecting, because deselecting sets the
                        // total to zero anyway.
                        if (SelectAll)
                        {
                            var files = DirectoryHelpers.GetBackupDirectorySize(item.Path, new HashSet<string>());
                            await item.CalculateDirectorySize(files);
                        }

                        // Update selections for backup folder
                        await BackupFolders.Items.Where(f => f.Path == item.Path).SingleOrDefault().UpdateSelectionsAsync(item);

                        // Can replace the IsDirty value set above, since SyncIsDirty recomputes it
                        // from NewlySelectedFolders for each root it accepts.
                        SyncIsDirty(item);
                    })));

                    // Roots sized 100 and 250 give 350 when selecting all; deselecting gives 0.
                    _storageVM.RequiredStorage = SelectAll ? Files.Sum(f => f.Size) : 0;
                }
                catch (Exception ex)
                {
                    this.Log().Error(ex, "Error while selecting all folders");
                }
                finally
                {
                    _storageVM.IsCalculating = false;
                    IsSelectingAllDone = true;
                }
            }
            );

            this.Log().Debug($"Select all folders on back up screen end: {DateTime.Now} ");
        }
        /// <summary>
        /// Public entry point that starts SelectAllChange and returns without waiting for it.
        /// </summary>
        public void ChangeSelectionAsync()
        {
            SelectAllChange();
        }

        #endregion

        #region Properties

        public bool DidCaptureRowAndColumn
        {
            get
            {
                return _didCaptureRowAndColumn;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _didCaptureRowAndColumn, value);
            }
        }

        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _selectAll, value);
            }
        }

        public bool IsSelectingAllDone
        {
            get
            {
                return _isSelectingAllDone;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _isSelectingAllDone, value);
            }
        }

        public StorageViewModel Storage => _storageVM;
        public OverrageViewModel OverrageViewModel => _overrageViewModel;

        public string PcName
        {
            get => _pcName;
            set => this.RaiseAndSetIfChanged(ref _pcName, value);
        }

        public string SelectAllHeader
        {
            get => _selectAllHeader;
            set => this.RaiseAndSetIfChanged(ref _selectAllHeader, value);
        }
        /// <summary>
        /// Rebuilt on every read from the backup folders whose Active flag is set.
        /// </summary>
        public List<string> BackupFoldersNames => BackupFolders.Items.Where(b => b.Active).Select(f => f.Name).ToList();

        public bool IsDirty
        {
            get => _isDirty;
            set => this.RaiseAndSetIfChanged(ref _isDirty, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public bool IsLoaded
        {
            get => _isLoaded;
            set => this.RaiseAndSetIfChanged(ref _isLoaded, value);
        }

        public ReactiveCommand<Unit, Unit> BackUpCommandAsync { get; private set; }
        public ReactiveCommand<Unit, Unit> GoBackCommand { get; private set; }
        public ReactiveCommand<Unit, Unit> SelectAllCommand { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The token is cancelled before the subscriptions go, so PrecalculateSizes can stop. Clear
        /// disposes the contained subscriptions, and Dispose then makes the composite dispose
        /// anything added later straight away.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            _windowClosedTokenSource.Cancel();
            _subscriptions.Clear();
            _subscriptions.Dispose();
        }

        /// <summary>
        /// Contains no await, so it finishes in one pass: it builds the storage summary from client
        /// status, wires the commands, subscribes to plan changes and signals _loadedResetEvent.
        /// </summary>
        protected override async Task InitializeAsync()
        {

            CanHide = false;
            PcName = AppContext.ClientInfo.BackupRepositoryDisplayName;

            _storageVM = new StorageViewModel()
            {
                TotalStorage = AppContext.ClientStatus.UserInfo.AllowedSpace,
                UsedStorage = AppContext.ClientStatus.UserInfo.TotalUsedSpace,
                FreeSpace = AppContext.ClientStatus.UserInfo.FreeSpace,
                HasUnlimitedStorage = AppContext.ClientStatus.CurrentPlanInfo.IsUnlimited
            };

            // Must come after _storageVM is assigned because the chain reads Storage. With
            // calculation finished, IsDirty true, FreeSpace 0 and no unlimited plan, backup is
            // disabled; an unlimited plan enables it.
            IObservable<bool> canBackup = this.WhenAny(x => x.Storage.IsCalculating, x => x.IsDirty, x => x.Storage.FreeSpace, x => x.Storage.HasUnlimitedStorage, (cal, dirty, freeSpace, unlimitedStorage) => !cal.Value && dirty.Value && (unlimitedStorage.Value || freeSpace.Value > 0))
                .ObserveOn(RxApp.MainThreadScheduler);

            GoBackCommand = ReactiveCommand.Create(OnGoBack);
            BackUpCommandAsync = ReactiveCommand.Create(BackUpAsync, canBackup);
            SelectAllCommand = ReactiveCommand.Create(SelectAllChange);

            // Keeps the storage bar's left label in step with the current plan name.
            this.WhenAnyValue(x => x._planProvider.CurrentPlanName).Subscribe(x =>
            {
                _storageVM.LeftLabelText = StorageBarHelper.GetLeftLabelText(x);
            });

            // Keeps HasUnlimitedStorage current after its initial value is set above.
            this.WhenAnyValue(x => x.AppContext.ClientStatus.CurrentPlanInfo.IsUnlimited).Subscribe(x =>
            {
                _storageVM.HasUnlimitedStorage = x;
            });

            _loadedResetEvent.Set();

            this.GetStartEventInfo(MetricsEvent.OnBoardingSetBackupFoldersLoadTime).End();
        }

        /// <summary>
        /// With initialLoad, every backup folder is recomputed and IsDirty is left alone. Otherwise
        /// a null folder means select-all: everything is recomputed when SelectAll is set, and 0 is
        /// used when it is not. A given folder narrows the recomputation instead. Any positive
        /// result marks the screen dirty.
        /// </summary>
        private async Task GetSize(DirectoryViewModel folder = null, bool initialLoad = false)
        {
            if (initialLoad)
            {
                _storageVM.RequiredStorage = await
                    GetRequiredStorageAsyncOnFolderChange();
            }
            else
            {
                // If folder is null it means Select All has been clicked
                _storageVM.RequiredStorage = folder == null ? SelectAll ? await
                   GetRequiredStorageAsyncOnFolderChange() : 0 : await
                   GetRequiredStorageAsyncOnFolderChange(folder);
                if (_storageVM.RequiredStorage > 0)
                    IsDirty = true;
            }
        }

        /// <summary>
        /// Convenience overload that calls the full version with usesLazyLoading set to false.
        /// </summary>
        public void OnTreeviewItemClick(DirectoryViewModel folder)
        {
            OnTreeviewItemClick(folder, false);
        }

        /// <summary>
        /// Runs in the background without being awaited. It loads the folder's descendants, sizes
        /// it from its files and recomputes required storage. Then it caches the size under the
        /// folder's path, refreshes Files and syncs the dirty state.
        /// </summary>
        public void OnTreeviewItemClick(DirectoryViewModel folder, bool usesLazyLoading)
        {
            _ = Task.Run(async () =>
            {
                _storageVM.IsCalculating = true;

                await folder.LoadDescendantsAsync(true);

                var files = await DirectoryHelpers.GetBackupDirectorySizeAsync(folder.Path, new HashSet<string>());

                await folder.CalculateDirectorySize(files);


                if (usesLazyLoading)
                {
                    // With lazy loading, the folder's top parent is passed to GetSize instead of
                    // the folder itself.
                    await GetSize(folder.FindTopParent());
                }
                else
                {
                    await GetSize(folder);
                }

                // Cached here so UpdateDisplaySize can restore this size for the same path later.
                this.PrecalculatedSizes[folder.Path] = folder.Size;

                RaisePropertyChanged(nameof(Files));
                _storageVM.IsCalculating = false;

                SyncIsDirty(folder);
            });
        }

        /// <summary>
        /// Records a folder's check state at its first dirty visit; a null IsChecked is stored as
        /// false. At a later visit, a value that no longer matches means the folder was toggled
        /// back. For example, an unchecked folder that is clicked is stored as true, and clicking
        /// it again gives false, which removes the entry. The folder and all its tracked
        /// descendants then drop out. Folders whose IsDirty is false return early and leave IsDirty
        /// unchanged.
        /// </summary>
        protected void SyncIsDirty(DirectoryViewModel folder)
        {
            if (folder.IsDirty == false)
                return;

            if (NewlySelectedFolders.TryGetValue(folder, out bool d))
            {
                if (d != folder.IsChecked)
                {
                    // Folder is intial state, no need to backup it
                    NewlySelectedFolders.TryRemove(folder, out _);
                    // The separator is appended so that removing C:\Data does not also remove
                    // C:\Data2.
                    var parentPath = folder.Path + Path.DirectorySeparatorChar;
                    NewlySelectedFolders.Where(x => x.Key.Path.StartsWith(parentPath)).Select(x => x.Key).ToList()
                                            .ForEach(x => NewlySelectedFolders.TryRemove(x, out _));
                }
            }
            else
            {
                NewlySelectedFolders.TryAdd(folder, folder.IsChecked ?? false);
            }

            IsDirty = !NewlySelectedFolders.IsEmpty;
        }

        protected override async void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Awaited inside an async void override, so exceptions from loading are not returned
            // to the caller.
            await OnLoadedAsync();
        }

        public async Task OnLoadedAsync()
        {
            IsLoading = true;

            // ConfigureAwait(true) resumes on the captured context, so the UI state set afterwards
            // stays on it.
            await LoadOrAddDefaultLocations().ConfigureAwait(true);

            _storageVM.IsCalculating = true;

            await Task.Run(async () =>
            {
                var result = await _storageCalculationService.PrecalculateSizes(
                    _context.ClientStatus.DeviceStatus.IsReady(), Files, _windowClosedTokenSource.Token);

                if (result.PrecalculatedSizes != null)
                {
                    // Replaces the whole size dictionary instance rather than merging entries into
                    // it.
                    PrecalculatedSizes = result.PrecalculatedSizes;
                    _backupParams.FilesSelectedForBackup = result.FilesSelectedForBackup;
                    _filesCount = result.FilesSelectedForBackup.Count;
                    _requiredStorage = (long)result.TotalBytes;
                    _storageVM.RequiredStorage = (long)result.TotalBytes;
                }

                if (result.IsLoaded.HasValue)
                {
                    IsLoaded = result.IsLoaded.Value;
                }

                // When the device is not ready, initialLoad is false and folder is null. Required
                // storage therefore becomes 0 unless SelectAll is set.
                if (result.RecalculateSizes)
                {
                    _storageVM.IsCalculating = true;
                    await GetSize(initialLoad: _context.ClientStatus.DeviceStatus.IsReady()).ConfigureAwait(false);
                }

            });

            _storageVM.IsCalculating = false;
            // Set to true after the background work, whatever result.IsLoaded reported.
            IsLoaded = true;
            IsLoading = false;
            this.GetStartEventInfo(MetricsEvent.OnBoardingCustomizeBackupFoldersLoadTime).End();
        }

        /// <summary>
        /// Bound to BackUpCommandAsync and enabled by canBackup. It stops with a message when no
        /// folder is checked. During onboarding it first pushes the display name to the server, and
        /// a failed push stops with an error dialog. It then saves, closes the screen and finishes
        /// the onboarding metrics. Any exception hides the spinner, is logged and shows the error
        /// dialog.
        /// </summary>
        private async void BackUpAsync()
        {
            try
            {
                var selectedFolders = DirectoryViewModelHelpers.Flatten(Files, f => f.IsChecked == true, f => f.Path);
                if (!selectedFolders.Any())
                {
                    Platform.Platform.ShowErrorMessage(Strings.OnboardingCustomizeBackupValidationMessage, Strings.OnBackupWizardButtonStart);
                    return;
                }

                // Spinner text is shown only during onboarding; a ready device gets an empty
                // string.
                ShowGlobalSpinner(true, !_context.ClientStatus.DeviceStatus.IsReady()
                    ? Strings.BackupViewBackingupText + " " + _context.ClientInfo.BackupRepositoryDisplayName : string.Empty);
                var isUpdatedInRepository = true;
                // Initial login/onboard - not ready.
                if (!_context.ClientStatus.DeviceStatus.IsReady())
                {
                    isUpdatedInRepository = await _devicesHelper.UpdateDisplayNameToServer().ConfigureAwait(true);

                }
                if (!isUpdatedInRepository)
                {
                    ShowGlobalSpinner(false);
                    _windowViewManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
                    return;
                }
                // The folder-added flag is set only when at least one tracked folder ends up
                // checked.
                if (NewlySelectedFolders.Any(f => f.Key.IsChecked == true))
                {
                    this.SyncContext.ClientMetadata.SetIsFolderAdded(true);
                }
                await SaveAsync().ConfigureAwait(true);

                // Keeps the spinner up for a further second after saving, before hiding it.
                await Task.Delay(1000).ConfigureAwait(true);
                ShowGlobalSpinner(false);

                TryCloseAsync();
                if (!_context.ClientStatus.DeviceStatus.IsReady())
                {
                    AppContext.OnBoardingDetails.SetOnBoardingComplete(StepResult.Success);
                }
                var onboardinfo = new (string Key, object Value)[]
                {
                    (MetricsEventProperties.PREVIOUS_SCREEN,
                        this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen),
                    (MetricsEventProperties.NEXT_SCREEN, Constants.ONBOARD_FINISHED)
                };
                this.GetStartEventInfo(MetricsEvent.OnBoardingSetBackupFolders).End(onboardinfo);
                this.GetStartEventInfo(MetricsEvent.OnBoarding).RemoveProperty(MetricsEventProperties.DROP_SCREEN).End((MetricsEventProperties.ADD_DEVICE, true));

                // TOTAL_FOLDERS is the number of paths Flatten returned for checked folders.
                this.CreateSingleEventInfo(MetricsEvent.BackupSummary, (MetricsEventProperties.TOTAL_FILES, _filesCount),
                    (MetricsEventProperties.TOTAL_FOLDERS, selectedFolders.Count()),
                    (MetricsEventProperties.BACKUP_SIZE, _requiredStorage));
            }

            catch (Exception ex)
            {
                ShowGlobalSpinner(false);
                this.Log().Error(ex, "Something went wrong.");
                _windowViewManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
            }
        }

        /// <summary>
        /// Ends the SetBackupFolders event with the device-name screen as next and resets the
        /// onboarding screens. A ready device simply closes this screen; during onboarding the
        /// device-name view is shown instead.
        /// </summary>
        public void OnGoBack()
        {
            var onboardInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
            this.GetStartEventInfo(MetricsEvent.OnBoardingSetBackupFolders).End(
                (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingChooseDeviceName.Name),
                (MetricsEventProperties.PREVIOUS_SCREEN, onboardInfo.PreviousScreen));
            onboardInfo.SetOnBoardScreens(string.Empty, MetricsEvent.OnBoardingSetBackupFolders.Name);
            if (_context.ClientStatus.DeviceStatus.IsReady())
            {
                TryCloseAsync();
            }
            else
            {
                this.ShowConductorWindow<MasterViewModel, DeviceNameViewModel>();
            }
        }
        /// <summary>
        /// Continue skips a backup folder, Break stops the loop, and Success keeps the updated
        /// totals. ComputeAsync never returns Undefined.
        /// </summary>
        private enum ComputeReturn { Undefined, Success, Continue, Break }
        /// <summary>
        /// Handles one backup folder and passes the running totals back. The file list is filled in
        /// place with AddRange and is also returned.
        /// </summary>
        private async Task<(ComputeReturn, long, List<FileDropped>)> ComputeAsync(RootDirectoryViewModel backupFolder, long requiredStorage, List<FileDropped> filesSelectedForBackup)
        {
            try
            {
                // Finds the root in Files that has the same path as the backup folder.
                var newSelectionsTree = Files.Where(f => f.Path == backupFolder.Path).SingleOrDefault();

                // Folders served by a virtual file provider are skipped and add nothing to the
                // totals.
                if (_virtualFileProvider.CheckIfProviderExists(newSelectionsTree.Path))
                {
                    return (ComputeReturn.Continue, requiredStorage, filesSelectedForBackup);
                }
                // Update selections for backup folder
                await backupFolder.UpdateSelectionsAsync(newSelectionsTree);

                // If the root folder is partially selected, the size of what has been selected is still computed
                if (newSelectionsTree.IsChecked == false && backupFolder.IsPartiallySelected == false)
                {
                    return (ComputeReturn.Continue, requiredStorage, filesSelectedForBackup);
                }

                // Example: files of 10 and 30 bytes give 40 for this folder. With requiredStorage
                // at 100, the running total becomes 140 and the root's Size becomes 40.
                List<FileSizeModel> files = await backupFolder.GetRequiredStorageAsync();
                long requiredBytesForBackupFolder = files.Sum(f => f.FileSize);

                // Update sizes for calculated directories
                var precalculatedSizeDict = _storageCalculationService.UpdateDirectorySizes(files);
                // The service may return null. Otherwise the new sizes go into the known cache and
                // onto the tree under this root.
                if (precalculatedSizeDict != null)
                {
                    SyncSizes(precalculatedSizeDict);
                    UpdateSizes(newSelectionsTree, precalculatedSizeDict);
                }

                // Update the result
                requiredStorage += (long)requiredBytesForBackupFolder;
                newSelectionsTree.Size = requiredBytesForBackupFolder;
                filesSelectedForBackup.AddRange(files.Select(f => new FileDropped(f.FilePath, f.Attributes)).ToList());
            }
            catch (Exception ex)
            {
                // On error a dialog is shown and Break stops the remaining folders. The caller
                // still keeps the files gathered so far.
                this.Log().Error(ex, "Error while calculating required storage");
                _windowViewManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
                return (ComputeReturn.Break, requiredStorage, filesSelectedForBackup);
            }

            return (ComputeReturn.Success, requiredStorage, filesSelectedForBackup);
        }

        /// <summary>
        /// Update sizes for the newly selected directories based on
        /// precalculated sizes. Traverse the whole view model and update
        /// the sizes in the folders, if found in the precalculated sizes dictionary
        /// </summary>
        private void UpdateSizes(DirectoryViewModel model, ConcurrentDictionary<string, long> precalculatedSizes)
        {
            if (precalculatedSizes.TryGetValue(model.Path, out long preCalculatedSize))
            {
                model.Size = preCalculatedSize;
            }

            foreach (var child in model.Files)
            {
                // Recurses into every child, whether or not the parent's path was found.
                UpdateSizes(child, precalculatedSizes);
            }
        }

        /// <summary>
        /// Update the already known precalculated sizes with the newly calculated values
        /// </summary>
        private void SyncSizes(ConcurrentDictionary<string, long> precalculatedSizes)
        {
            // Only overwrites paths already cached. A cache holding A plus new values for A and B
            // updates A and ignores B.
            foreach (var size in precalculatedSizes)
            {
                if (this.PrecalculatedSizes.ContainsKey(size.Key))
                {
                    this.PrecalculatedSizes[size.Key] = size.Value;
                }
            }
        }

        public void UpdateDisplaySize(DirectoryViewModel directoryViewModel)
        {
            // Leaves Size unchanged when the path has no cached value.
            if (!this.PrecalculatedSizes.TryGetValue(directoryViewModel.Path, out long precalculatedSize))
                return;

            directoryViewModel.Size = precalculatedSize;
        }
        /// <summary>
        /// Resets _requiredStorage, then sums every backup folder that the filter lets through.
        /// With no folder given, all of them are included. With a folder given, active ones and any
        /// whose path starts the folder's path are included: for a click in C:\Users\A\Docs, an
        /// inactive C:\Users\A is still included. The gathered files go to _backupParams and set
        /// _filesCount.
        /// </summary>
        private async Task<long> GetRequiredStorageAsyncOnFolderChange(DirectoryViewModel selectedFolder = null)
        {
            // Reset required storage
            _requiredStorage = 0;

            var filesSelectedForBackup = new List<FileDropped>();
            foreach (var backupFolder in BackupFolders.Items.Where(b => selectedFolder == null || selectedFolder.Path.StartsWith(b.Path) || b.Active))
            {
                var computingResult = await ComputeAsync(backupFolder, _requiredStorage, filesSelectedForBackup);
                if (computingResult.Item1 == ComputeReturn.Continue)
                {
                    continue;
                }
                else if (computingResult.Item1 == ComputeReturn.Break)
                {
                    break;
                }

                // Only Success results reach here; Continue and Break leave the totals as they
                // were.
                _requiredStorage = computingResult.Item2;
                filesSelectedForBackup = computingResult.Item3;
            }

            _backupParams.FilesSelectedForBackup = filesSelectedForBackup;
            _filesCount = filesSelectedForBackup.Count;

            return _requiredStorage;
        }

        /// <summary>
        /// Completion target of the constructor's InitializeAsync subscription; it has no body.
        /// </summary>
        private void OnNext()
        {
        }

        #endregion
    }
}
