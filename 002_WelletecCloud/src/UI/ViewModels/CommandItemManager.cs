/*
 * Builds the fixed set of command items for the app's menus and header and exposes them as
 * observable lists that a view can bind to. Each command gets reactive conditions built from
 * login, onboarding, plan, sync, update and backtrack state. Most of these conditions also pass
 * through IsEnable, which adds two shared gates: no mandatory update pending and no backtrack
 * running. The constructor first sets up the shared derived streams and then calls CreateCommands,
 * which fills the three public lists. Every command it registers also goes into a flat cache that
 * GetCommand searches by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using DynamicData;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.ViewModels;

public class CommandItemManager : ReactiveObject, IEnableLogger, IEnableMetricsEventManager
{
    private readonly CommandItemActions _commandItemActions;
    private readonly AppStatus _appStatus;
    private readonly ClientStatus _clientStatus;
    private readonly IStoragePlanProvider _plansProvider;
    private readonly UserSettings _userSettings;
    private readonly UpdateStatesManager _updateStates;
    private readonly IUploadDelayer _uploadDelayer;
    private readonly PwaFeature _pwaFeature;
    private readonly BacktrackFeature _backtrackFeature;
    private readonly IObservable<bool> _whenDeviceIsReadyOrSkipped;
    private readonly IObservable<bool> _canShowPauseResumeCommand;
    private readonly SyncDataContext _syncDataContext;
    private readonly ObservableAsPropertyHelper<bool> _isLoggedIn;
    private readonly ObservableAsPropertyHelper<bool> _isBacktrackEnabled;
    /// <summary>
    /// Flat registry of every command CreateCommands registers, including ThreeDots, which belongs
    /// to no list; GetCommand searches only this list.
    /// </summary>
    private readonly List<CommandItem> _cacheCommands = [];
    /// <summary>
    /// The private mutable SourceLists are written only during CreateCommands; outside code sees
    /// them through the read-only IObservableList views set up in the constructor, in the order the
    /// commands were added.
    /// </summary>
    private readonly SourceList<CommandItem> _contextMenuCommands = new();
    private readonly SourceList<CommandItem> _headerCommands = new();
    private readonly SourceList<CommandItem> _sysTrayContextMenuCommands = new();


    public IObservableList<CommandItem> ContextMenuCommands { get; }

    public IObservableList<CommandItem> HeaderCommands { get; }

    public IObservableList<CommandItem> SysTrayContextMenuCommands { get; }

    public bool IsLoggedIn => _isLoggedIn.Value;

    public bool IsBacktrackEnabled => _isBacktrackEnabled.Value;

    public CommandItemManager(AppStatus appStatus, ClientStatus clientStatus, UserSettings userSettings, IStoragePlanProvider plansProvider, UpdateStatesManager updateStates, IUploadDelayer uploadDelayer, CommandItemActions commandItemActions, PwaFeature pwaFeature, SyncDataContext syncDataContext, BacktrackFeature backtrackFeature)
    {
        _appStatus = appStatus;
        _clientStatus = clientStatus;
        _userSettings = userSettings;
        _plansProvider = plansProvider;
        _updateStates = updateStates;
        _uploadDelayer = uploadDelayer;
        _pwaFeature = pwaFeature;
        _commandItemActions = commandItemActions;
        _syncDataContext = syncDataContext;
        _backtrackFeature = backtrackFeature;
        ContextMenuCommands = _contextMenuCommands.AsObservableList();
        HeaderCommands = _headerCommands.AsObservableList();
        SysTrayContextMenuCommands = _sysTrayContextMenuCommands.AsObservableList();

        // Must be assigned before the streams below, because they observe IsLoggedIn, which reads
        // _isLoggedIn.Value.
        _isLoggedIn = this.WhenAnyValue(x => x._appStatus.LoginStatus)
            .Select(status => status.IsLoggedIn)
            .ToProperty(this, x => x.IsLoggedIn);

        // Shared by Pause, Resume and SelectFiles: true only when logged in, the device is added
        // during onboarding, the plan is VDrive and uploads are allowed.
        _canShowPauseResumeCommand = this.WhenAnyValue(x => x.IsLoggedIn, x => x._userSettings.OnBoardingStatus, x => x._clientStatus.CurrentPlanInfo, x => x._uploadDelayer.IsUploadAllowed, (isLoggedIn, onBoardingStatus, plan, isUploadAllowed) => isLoggedIn && onBoardingStatus.IsDeviceAdded() && plan.IsVDrive && isUploadAllowed).ObserveOnMainScheduler();
        // Starts from logged in and not a contacts-only plan, then forces false while the device
        // is not yet added but reports Healthy or Degraded. Example: logged in, normal plan,
        // device not added, status Healthy gives false; the same case with another status gives
        // true.
        _whenDeviceIsReadyOrSkipped = this.WhenAnyValue(x => x.IsLoggedIn, x => x._clientStatus.CurrentPlanInfo, x => x._clientStatus.DeviceStatus, x => x._userSettings.OnBoardingStatus, (isLoggedIn, plan, deviceStatus, onBoardingStatus) =>
        {
            var result = isLoggedIn && !plan.IsContactsOnly;
            if (!onBoardingStatus.IsDeviceAdded())
            {
                if (deviceStatus is DeviceStatus.Healthy or DeviceStatus.Degraded)
                {
                    result = false;
                }
            }
            return result;
        }).ObserveOnMainScheduler();

        // True only when both the backtrack feature flag and the user's own backtrack setting are
        // on.
        _isBacktrackEnabled = this.WhenAnyValue(x=>x._backtrackFeature.ShowBacktrackFeature, 
                x=>x._clientStatus.UserInfo.IsBacktrackEnabled, 
                (showBacktrackfeature,isBacktrackEnabled) => showBacktrackfeature && isBacktrackEnabled)
            .ToProperty(this, x => x.IsBacktrackEnabled);

        // Runs last because the command builders combine _canShowPauseResumeCommand and
        // _whenDeviceIsReadyOrSkipped; Rx's CombineLatest throws on a null source.
        CreateCommands();
    }

    /// <summary>
    /// Linear search by Name; an unknown name is logged and then throws InvalidOperationException,
    /// so callers must use only names registered in CreateCommands.
    /// </summary>
    public CommandItem GetCommand(string commandName)
    {
        // Names are not unique: "Update" and "Quit" are each registered twice. FirstOrDefault
        // returns the context-menu versions because they are added before the right-click ones.
        var command = _cacheCommands.FirstOrDefault(c => c.Name == commandName);
        if (command == null)
        {
            this.Log().Error($"Command {commandName} doesnt exist in CommandItemManager.");
            throw new InvalidOperationException();
        }

        return command;
    }

    /// <summary>
    /// The order of the Add calls is the order of the items in each exposed list.
    /// </summary>
    private void CreateCommands()
    {
        // Clearing first means a rerun rebuilds the lists instead of appending duplicate commands.
        _cacheCommands.Clear();
        _contextMenuCommands.Clear();
        _headerCommands.Clear();
        _sysTrayContextMenuCommands.Clear();

        AddToContextMenu(CreateOpenExplorerCommand());
        AddToContextMenu(CreateOpenInWebCommand());
        AddToContextMenu(CreatePauseCommand());
        AddToContextMenu(CreateResumeCommand());

        AddToContextMenu(CreateBacktrackCommand());
        AddToContextMenu(CreateHelpCommand());
        AddToContextMenu(CreateSettingsCommand());
        AddToContextMenu(CreateSignOutCommand());
        AddToContextMenu(CreateUninstallCommand());
        AddToContextMenu(CreateUpdateCommand());
        AddToContextMenu(CreateQuitCommand());

        AddToHeader(CreateSignCommand());
        AddToHeader(CreateHomeCommand());
        AddToHeader(CreateBellCommand());
        AddToHeader(CreateSelectCommand());

        // Registered only in the cache, so it can be found with GetCommand("ThreeDots") but
        // appears in none of the bound lists.
        AddToCache(CreateThreeDotsCommand());

        AddToCloudRightClickMenu(CreateCloudRightClickMenuOpenJaltaDexCommand());
        AddToCloudRightClickMenu(CreateCloudRightClickMenuOpenPreferencesCommand());
        AddToCloudRightClickMenu(CreateCloudRightClickMenuCheckForUpdateCommand());
        AddToCloudRightClickMenu(CreateCloudRightClickMenuHelpCommand());
        AddToCloudRightClickMenu(CreateCloudRightClickUpdateCommand());
        AddToCloudRightClickMenu(CreateCloudRightClickMenuQuitCommand());
    }

    /// <summary>
    /// Wraps a command's own condition with the global gates: the result is true only when no
    /// mandatory update is available, BacktrackMode is not Running and the condition is true.
    /// </summary>
    private IObservable<bool> IsEnable(IObservable<bool> condition)
    {
        // A missing condition yields a constant false instead of an exception.
        if (condition == null)
        {
            return Observable.Return(false);
        }
        var updateState = _updateStates.WhenAnyValue(x => x.IsMandatoryUpdateAvailable).ObserveOnMainScheduler();
        var backtrackState = this.WhenAnyValue(x => x._appStatus.BacktrackMode, isBacktracking => isBacktracking == BacktrackMode.Running).ObserveOnMainScheduler();
        // CombineLatest emits nothing until all three sources have produced a value. Example:
        // mandatory update false, backtrack Running and condition true gives false.
        return Observable.CombineLatest(updateState, backtrackState, condition, (isMandatory, isBTing, c) => !isMandatory && !isBTing && c).ObserveOnMainScheduler();
    }

    /// <summary>
    /// Resume is the counterpart of Pause: its second stream requires a paused or parked state, and
    /// both are hidden while restoring.
    /// </summary>
    private CommandItem CreateResumeCommand()
    {
        var compactViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, x => x._updateStates.IsMandatoryUpdateAvailable, (state, mandatoryUpdateAvailable) => state.IsPausedOrParked() && !mandatoryUpdateAvailable).ObserveOnMainScheduler();
        // Unlike Pause, Resume is also hidden while backtracking.
        var menuViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsRestoring() && !state.IsBackTracking() && state.IsPausedOrParked());
        var condition = Observable.CombineLatest(_canShowPauseResumeCommand, menuViewCondition, (show, others) => show && others).ObserveOnMainScheduler();
        return new CommandItem("Resume", Strings.SysTrayCompactMenuViewResumeButton, _commandItemActions.OnResume, IsEnable(compactViewCondition), condition, true);
    }

    /// <summary>
    /// The enable side needs CanOpenSettings, plus an initialized VFS when the projected file
    /// system is on. The visibility side needs the device ready or skipped, no restore running, and
    /// a plan the user can change or an OTT user.
    /// </summary>
    private CommandItem CreateSettingsCommand()
    {
        var compactViewCondition = this.WhenAnyValue(x => x._clientStatus.CanOpenSettings, x => x._clientStatus.VfsInitialized, (canOpenSettings, vfsInitialized) =>
        {
            // With the projected file system off, vfsInitialized is ignored and treated as true.
            var projectedFileSystemEnabled = ClientInfo.Instance.ProjectedFileSystemEnabled ? vfsInitialized : true;
            return canOpenSettings && projectedFileSystemEnabled;
        }).ObserveOnMainScheduler();
        var menuViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state =>
        {
            // The plan provider values are read only when the sync state changes; a change to them
            // alone does not re-evaluate this stream.
            var planSupported = _plansProvider.CanUserChangePlan || _plansProvider.IsOttUser;
            return !state.IsRestoring() && planSupported;
        });
        var condition = Observable.CombineLatest(_whenDeviceIsReadyOrSkipped, menuViewCondition, (isReady, canBeShown) => isReady && canBeShown).ObserveOnMainScheduler();
        return new CommandItem("Settings", Strings.ToolbarSettingsText, _commandItemActions.OnSettings, IsEnable(compactViewCondition), condition);
    }

    /// <summary>
    /// The enable side requires CanPause, no mandatory update and a sync state that is not
    /// backtracking; the sync state is the third WhenAnyValue value.
    /// </summary>
    private CommandItem CreatePauseCommand()
    {
        var compactViewCondition = this.WhenAnyValue(x => x._clientStatus.CanPause, x => x._updateStates.IsMandatoryUpdateAvailable, x => x._clientStatus.CurrentSyncState, (canPause, mandatoryUpdateAvailable, isBacktracking) => canPause && !mandatoryUpdateAvailable && !isBacktracking.IsBackTracking()).ObserveOnMainScheduler();
        var menuViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsRestoring() && !state.IsPausedOrParked());
        var condition = Observable.CombineLatest(_canShowPauseResumeCommand, menuViewCondition, (show, others) => show && others).ObserveOnMainScheduler();
        return new CommandItem("Pause", Strings.TollbarPauseText, _commandItemActions.OnPause, IsEnable(compactViewCondition), condition, true);
    }

    /// <summary>
    /// Passes null where other commands pass an enable stream, and a constant true as the second
    /// condition.
    /// </summary>
    private CommandItem CreateQuitCommand()
    {
        return new CommandItem("Quit", Strings.SysTrayCompactMenuViewMenuItemQuit, _commandItemActions.OnQuit, null, Observable.Return(true));
    }

    /// <summary>
    /// The first condition does not go through IsEnable, so this command stays enabled when a
    /// mandatory update is pending; it blocks only during backtracking. It is listed whenever any
    /// update, normal or mandatory, is available.
    /// </summary>
    public CommandItem CreateUpdateCommand()
    {
        var condition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsBackTracking()).ObserveOnMainScheduler();
        var updateAvailiable = this.WhenAnyValue(x => x._updateStates.IsUpdateAvailable, x => x._updateStates.IsMandatoryUpdateAvailable, (newUpdate, mandatoryUpdate) => newUpdate || mandatoryUpdate);
        return new CommandItem("Update", Strings.ToolbarUpdateAvailable, _commandItemActions.OnUpdate, condition, updateAvailiable);
    }

    /// <summary>
    /// Listed only for a logged-in user with a device added, an unlimited plan and
    /// IsBacktrackEnabled true. IsEnable also disables it while BacktrackMode is Running.
    /// </summary>
    private CommandItem CreateBacktrackCommand()
    {
        var _condition = this.WhenAnyValue(x => x.IsLoggedIn, x => x._userSettings.OnBoardingStatus, x => x._clientStatus.CurrentPlanInfo, x => x.IsBacktrackEnabled, (isLoggedIn, onBoardingStatus, plan, backtrackEnabled) => isLoggedIn && onBoardingStatus.IsDeviceAdded() && plan.IsUnlimited && backtrackEnabled);
        var compactViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsBackTracking()).ObserveOnMainScheduler();
        return new CommandItem("Backtrack", Strings.ToolbarBacktrackName, _commandItemActions.OnBacktrack, IsEnable(compactViewCondition), _condition, true);
    }

    private CommandItem CreateHelpCommand()
    {
        var condition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsBackTracking()).ObserveOnMainScheduler();
        return new CommandItem("HelpSupprt", Strings.ToolbarHelpText, _commandItemActions.OnHelp, IsEnable(condition), _whenDeviceIsReadyOrSkipped);
    }

    /// <summary>
    /// The label depends on the platform, and the command is listed only when the device is ready
    /// or skipped and the projected file system is enabled.
    /// </summary>
    private CommandItem CreateOpenExplorerCommand()
    {
        var condition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsBackTracking()).ObserveOnMainScheduler();
        // Sampled once when the command is built; a later change to ProjectedFileSystemEnabled is
        // not seen.
        var vfsEnable = Observable.Return(ClientInfo.Instance.ProjectedFileSystemEnabled);

        var menuViewCondition = Observable.CombineLatest(_whenDeviceIsReadyOrSkipped, vfsEnable, (readySkip, vfsEnable) => readySkip && vfsEnable).ObserveOnMainScheduler();

        return new CommandItem("OpenExplorer", PlatformHelper.IsRunningOnWindows() ? Strings.ToolbarExplorerText : Strings.ToolbarFinderText, _commandItemActions.OnExplorer, IsEnable(condition), menuViewCondition, false);
    }

    private CommandItem CreateOpenInWebCommand()
    {
        var condition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsBackTracking()).ObserveOnMainScheduler();
        return new CommandItem("OpenInWeb", Strings.SysTrayCompactMenuViewOpenInWebText, _commandItemActions.OpenInWeb, IsEnable(condition), _whenDeviceIsReadyOrSkipped, false);
    }

    /// <summary>
    /// Listed for a logged-in user whose plan is contacts-only, or who cannot change plan and has
    /// completed onboarding. With a constant true condition, enablement depends only on the
    /// IsEnable gates.
    /// </summary>
    private CommandItem CreateSignOutCommand()
    {
        var menuViewCondition = this.WhenAnyValue(x => x.IsLoggedIn, 
            x => x._clientStatus.CurrentPlanInfo, 
            x => x._userSettings.OnBoardingStatus, 
            (isLoggedIn, plan, onBoardingStatus) => isLoggedIn && (plan.IsContactsOnly || (!_plansProvider.CanUserChangePlan && onBoardingStatus.IsCompleted()))).ObserveOnMainScheduler();
        return new CommandItem("SignOut", Strings.SysTrayCompactMenuViewMenuItemSignOut, _commandItemActions.OnSignOut, IsEnable(Observable.Return(true)), menuViewCondition);
    }

    private CommandItem CreateUninstallCommand()
    {
        // Same listing rule as SignOut, limited to non-Windows platforms; the platform check is
        // evaluated once when the command is built.
        var isMacOs = PlatformHelper.IsRunningOnWindows() == false;
        var menuViewCondition = this.WhenAnyValue(x => x.IsLoggedIn, x => x._clientStatus.CurrentPlanInfo, x => x._userSettings.OnBoardingStatus, (isLoggedIn, plan, onBoardingStatus) => isMacOs && isLoggedIn && (plan.IsContactsOnly || (!_plansProvider.CanUserChangePlan && onBoardingStatus.IsCompleted())));

        return new CommandItem("Uninstall", Strings.SystemTrayViewMenuItemUninstall, _commandItemActions.OnUninstall, IsEnable(Observable.Return(true)), menuViewCondition);
    }

    /// <summary>
    /// The two tests are not identical: the enable side requires LoginStatus to equal LoggedOut
    /// exactly, while the listing side only needs IsLoggedIn to be false.
    /// </summary>
    private CommandItem CreateSignCommand()
    {
        var compactViewCondition = this.WhenAnyValue(x => x._appStatus.LoginStatus, (status) => status == LoginStatus.LoggedOut).ObserveOnMainScheduler();
        var menuViewCondition = this.WhenAnyValue(x => x.IsLoggedIn, (isLoggedIn) => !isLoggedIn).ObserveOnMainScheduler();

        return new CommandItem("SignIn", Strings.SysTrayCompactMenuViewMenuItemSignIn, _commandItemActions.OnSignIn, IsEnable(compactViewCondition), menuViewCondition);
    }

    /// <summary>
    /// Uses the overload with a separate display text and tooltip. It is enabled when PWA is on and
    /// no backtrack is InProgress, and listed only when LoggedIn.
    /// </summary>
    private CommandItem CreateHomeCommand()
    {
        var canShowPwaHome = this.WhenAnyValue(x => x._pwaFeature.IsPwaEnabled).ObserveOnMainScheduler();
        var isBacktrackProgress = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.BacktrackStatus, status => status != BacktrackStatusEnum.InProgress).ObserveOnMainScheduler();
        var compactViewCondition = Observable.CombineLatest(canShowPwaHome, isBacktrackProgress, (others, isBacktrackProgress) => others && isBacktrackProgress).ObserveOnMainScheduler();
        var menuViewCondition = this.WhenAnyValue(x => x._appStatus.LoginStatus, (status) => status == LoginStatus.LoggedIn).ObserveOnMainScheduler();

        return new CommandItem("Home", "Home", Strings.HeaderHomeToolTip, _commandItemActions.OnHome, IsEnable(compactViewCondition), menuViewCondition);
    }

    /// <summary>
    /// The second condition is a constant false, while the first still tracks CanShowPwa and
    /// backtrack status.
    /// </summary>
    private CommandItem CreateBellCommand()
    {
        var canShowPwaRelated = this.WhenAnyValue(x => x._pwaFeature.CanShowPwa).ObserveOnMainScheduler();
        var isBacktrackProgress = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.BacktrackStatus, status => status != BacktrackStatusEnum.InProgress).ObserveOnMainScheduler();
        var compactViewCondition = Observable.CombineLatest(canShowPwaRelated, isBacktrackProgress, (others, isBacktrackProgress) => others && isBacktrackProgress).ObserveOnMainScheduler();
        var menuViewCondition = Observable.Return(false);

        return new CommandItem("Bell", "Bell", Strings.HeaderBellToolTip, _commandItemActions.OnBell, IsEnable(compactViewCondition), menuViewCondition);
    }

    /// <summary>
    /// Neither condition passes through IsEnable; it is disabled only while BacktrackStatus is
    /// InProgress and always has a constant true second condition.
    /// </summary>
    private CommandItem CreateThreeDotsCommand()
    {
        var compactViewCondition = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.BacktrackStatus, status => status != BacktrackStatusEnum.InProgress).ObserveOnMainScheduler();
        var menuViewCondition = Observable.Return(true);
        return new CommandItem("ThreeDots", "", Strings.HeaderContextMenuToolTip, _commandItemActions.OnThreeDots, compactViewCondition, menuViewCondition);
    }

    /// <summary>
    /// The enable side combines five streams, in order: pause/resume eligibility, not restoring or
    /// backtracking, backtrack status not InProgress, currently syncing, and syncing phase
    /// Complete. The listing side only checks LoginStatus.
    /// </summary>
    private CommandItem CreateSelectCommand()
    {
        var cloudRightClickSelectCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, x => !x.IsRestoring() && !x.IsBackTracking());
        var othersConditionForWindows = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.BacktrackStatus,
            status => status != BacktrackStatusEnum.InProgress).ObserveOnMainScheduler();
        var isBacktrackProgressForWindows = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState,
            state => state.IsSyncing()).ObserveOnMainScheduler();
        //declare complete condition
        var isDeclareCompleteFinish = this.WhenAnyValue(x => x._syncDataContext.SyncProgress.SyncingPhase,
            phase => phase == SyncingPhases.Complete).ObserveOnMainScheduler();
        // All must hold except syncing, which must be false. Example: every other value true but
        // SyncingPhase not Complete gives false.
        var conditionForWindows = Observable.CombineLatest(_canShowPauseResumeCommand, cloudRightClickSelectCondition, othersConditionForWindows, isBacktrackProgressForWindows, isDeclareCompleteFinish,
            (show, others, isBacktrackProgress, isSyncing, isComplete) => show && others && isBacktrackProgress && !isSyncing && isComplete).ObserveOnMainScheduler();

        var menuViewConditionForMacOs = this.WhenAnyValue(x => x._appStatus.LoginStatus,
            (status) => status == LoginStatus.LoggedIn).ObserveOnMainScheduler();

        return new CommandItem("SelectFiles", "SelectFiles", Strings.ToolbarSelectFilesText1, _commandItemActions.OnSelectFiles, IsEnable(conditionForWindows), menuViewConditionForMacOs);
    }

    /// <summary>
    /// Not cached or listed; each call builds a new item with the three-argument overload, which
    /// takes no conditions.
    /// </summary>
    public CommandItem CreateLearnMoreCommand()
    {
        return new("Learn_More", Strings.SystrayCompactMenuLearnMoreText, _commandItemActions.LearnMore);
    }

    /// <summary>
    /// Each list helper also adds the command to _cacheCommands, so every displayed command can be
    /// found through GetCommand.
    /// </summary>
    private void AddToContextMenu(CommandItem command)
    {
        _contextMenuCommands.Add(command);
        _cacheCommands.Add(command);
    }

    private void AddToHeader(CommandItem command)
    {
        _headerCommands.Add(command);
        _cacheCommands.Add(command);
    }
    private void AddToCache(CommandItem command)
    {
        _cacheCommands.Add(command);
    }

    //windows的右键菜单
    private void AddToCloudRightClickMenu(CommandItem command)
    {
        _sysTrayContextMenuCommands.Add(command);
        _cacheCommands.Add(command);
    }

    /// <summary>
    /// The metrics event is recorded each time this method builds the command, not each time the
    /// command runs. The result is not cached, so GetCommand cannot find it.
    /// </summary>
    public CommandItem CreateCheckForUpdateCommand()
    {
        this.CreateSingleEventInfo(MetricsEvent.CheckForUpdates, (MetricsEventProperties.SOURCE, Constants.MENU));

        var condition = this.WhenAnyValue(x => x._appStatus.LoginStatus, x => x._updateStates.IsMandatoryUpdateAvailable, x => x._clientStatus.CurrentSyncState, (loginStatus, mandatoryUpdate, currSyncState) => loginStatus.IsLoggedIn && !mandatoryUpdate && !currSyncState.IsBackTracking()).ObserveOnMainScheduler();
        return new CommandItem("Check_Update", Strings.ToolbarMenuCheckForUpdateText, _commandItemActions.CheckUpdate, IsEnable(condition));
    }

    /// <summary>
    /// Enabled only when not backtracking, no mandatory update is pending and the network config
    /// has carriers, all further gated by IsEnable.
    /// </summary>
    private CommandItem CreateCloudRightClickMenuOpenJaltaDexCommand()
    {
        var _condition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, x => x._updateStates.IsMandatoryUpdateAvailable, (currSyncState, mandatoryUpdate) => !currSyncState.IsBackTracking() && !mandatoryUpdate).ObserveOnMainScheduler();
        // The null-conditional turns a missing NetworkConfig into false instead of throwing.
        var networkConfigCondition = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.NetworkConfig, networkConfig => networkConfig?.Carriers != null).ObserveOnMainScheduler();
        return new CommandItem("Open_JaltaDex", Strings.ToolbarMenuOpenJaltaDexText, _commandItemActions.OpenJaltaDex, IsEnable(_condition.CombineLatest(networkConfigCondition, (x, y) => x && y).ObserveOnMainScheduler()));
    }

    /// <summary>
    /// Stricter than Settings: it needs CanUserChangePlan, without the OTT alternative. The enable
    /// side repeats the mandatory-update check that IsEnable also applies.
    /// </summary>
    private CommandItem CreateCloudRightClickMenuOpenPreferencesCommand()
    {
        var _condition = this.WhenAnyValue(x => x._clientStatus.CanOpenSettings, x => x._updateStates.IsMandatoryUpdateAvailable, (canOpenSettings, mandatoryUpdate) => canOpenSettings && !mandatoryUpdate);
        var menuViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, state => !state.IsRestoring() && _plansProvider.CanUserChangePlan);
        var condition = Observable.CombineLatest(_whenDeviceIsReadyOrSkipped, menuViewCondition, (ready, others) => ready && others).ObserveOnMainScheduler();
        return new CommandItem("Open_Preferences", Strings.ToolbarMenuOpenPreferencesText, _commandItemActions.OpenPreferences, IsEnable(_condition), condition);
    }

    /// <summary>
    /// This metrics event, tagged with the cloud-icon source, is recorded while CreateCommands runs
    /// in the constructor.
    /// </summary>
    private CommandItem CreateCloudRightClickMenuCheckForUpdateCommand()
    {
        this.CreateSingleEventInfo(MetricsEvent.CheckForUpdates, (MetricsEventProperties.SOURCE, Constants.CLOUD_ICON));

        var condition = this.WhenAnyValue(x => x._appStatus.LoginStatus, x => x._clientStatus.CurrentSyncState, x => x._updateStates.IsMandatoryUpdateAvailable, (status, state, mandatoryUpdate) => status == LoginStatus.LoggedIn && !state.IsBackTracking() && !mandatoryUpdate).ObserveOnMainScheduler();
        return new CommandItem("Check_For_Updates", Strings.ToolbarMenuCheckForUpdateText, _commandItemActions.CheckUpdate, IsEnable(condition));
    }

    /// <summary>
    /// Checks the config for null before reading Carriers, and adds the backtrack and
    /// mandatory-update tests inside the stream.
    /// </summary>
    private CommandItem CreateCloudRightClickMenuHelpCommand()
    {
        var networkConfigCondition = this.WhenAnyValue(x => x._syncDataContext.AppDataContext.NetworkConfig, x => x._clientStatus.CurrentSyncState, x => x._updateStates.IsMandatoryUpdateAvailable, (networkConfig, state, mandatoryUpdate) => networkConfig != null && networkConfig.Carriers != null && !state.IsBackTracking() && !mandatoryUpdate).ObserveOnMainScheduler();
        return new CommandItem("Help", Strings.ToolbarMenuHelp, _commandItemActions.CloudRightClickMenuHelp, IsEnable(networkConfigCondition));
    }

    /// <summary>
    /// Shares the name "Update" with the context-menu command, so GetCommand returns the other one;
    /// this instance is reachable only through SysTrayContextMenuCommands.
    /// </summary>
    private CommandItem CreateCloudRightClickUpdateCommand()
    {
        var updateAvailiable = this.WhenAnyValue(x => x._updateStates.IsUpdateAvailable,
            x => x._updateStates.IsMandatoryUpdateAvailable,
            (newUpdate, mandatoryUpdate) => newUpdate || mandatoryUpdate);
        var compactViewCondition = this.WhenAnyValue(x => x._clientStatus.CurrentSyncState, currSyncState => !currSyncState.IsBackTracking()).ObserveOnMainScheduler();
        return new CommandItem("Update", Strings.ToolbarUpdateAvailable, _commandItemActions.CloudRightClickOnUpdate, compactViewCondition, updateAvailiable);
    }

    /// <summary>
    /// Also named "Quit", so GetCommand resolves to the context-menu Quit instead; this one uses
    /// the three-argument overload, which takes no conditions.
    /// </summary>
    private CommandItem CreateCloudRightClickMenuQuitCommand()
    {
        return new("Quit", Strings.SysTrayCompactMenuViewMenuItemQuit, _commandItemActions.CloudRightClickMenuQuit);
    }
}
