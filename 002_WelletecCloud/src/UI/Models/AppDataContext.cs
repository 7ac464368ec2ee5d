/*
 * Holds state shared across the UI as one reactive object: most settable properties raise a change
 * notification only when the value actually changes, while NetworkConfig is guarded by a lock and
 * notifies on every set. StateAbstract.OnEntry calls SetState through ISetState, which copies the
 * state into both AppStatus and ClientStatus. The session and the authentication details are
 * changed together by SetAuthenticatedSession and ResetAuthenticatedSession, and LoadUserSettings
 * takes its user id from them.
 */
using System.Diagnostics.CodeAnalysis;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.CrossSolution;
using Splat;

namespace Welletec.Cloud.UI.Models;

/// <summary>
///     Application wide data context, this serves as a hub for sharing state across the application.
///     This object should be injected to all state machine data contexts and available via DI 
///     when non-state classes require access to it as well.
/// </summary>
public class AppDataContext : ReactiveObject, IDataContext, ISetState<AppStates>, IEnableLogger, IEnableMetricsEventManager
{
    #region Fields

    private UserSettings _userSettings;
    private NetworkConfig _networkConfig;
    private ISecureStorageService _secureStorageService;
    private InstallationStatus _installationStatus;
    private bool? _configLoadError;
    private string _selectedPlanCode;
    private DeviceViewModel _selectedDownloadDevice;
    private DownloadStatus _downloadStatus;
    private BacktrackStatusEnum _backtrackStatus;
    private SettingsTemplateEnum _settingsSelectedTemplate;
    private bool? _isEditNickNameSuccess;
    private bool _isEditNickNameBusy;
    private readonly object _lockNetworkConfig = new object();

    #endregion

    /// <summary>
    /// Status objects, client info and settings are kept as passed in; authentication, onboarding
    /// and backtrack details start in their empty or initial form here.
    /// </summary>
    public AppDataContext(UserSettings userSettings, AppStatus appStatus, ClientStatus clientStatus, ClientInfo clientInfo, ISecureStorageService secureStorageService)
    {
        _userSettings = userSettings;
        AppStatus = appStatus;
        ClientInfo = clientInfo;
        ClientStatus = clientStatus;
        _secureStorageService = secureStorageService;
        AuthenticationDetails = AuthenticationDetails.Empty(_secureStorageService);
        OnBoardingDetails =
            new OnBoardingDetails(StepResult.StatusCantBeFulFilled);
        BacktrackDetails = new BacktrackDetails();
    }

    public InstallationStatus InstallationStatus
    {
        get => _installationStatus;
        set => this.RaiseAndSetIfChanged(ref _installationStatus, value);
    }

    internal bool CanHideToolBar { get; set; } = false;

    internal ClientInfo ClientInfo { get; }
    public ClientStatus ClientStatus { get; }
    public AppStatus AppStatus { get; }
    internal AuthenticationDetails AuthenticationDetails { get; set; }
    internal OnBoardingDetails OnBoardingDetails { get; set; }
    internal BacktrackDetails BacktrackDetails { get; set; }

    /// <summary>
    /// Reads and writes of the reference are serialized by a dedicated lock; members of the config
    /// object itself are not covered by it.
    /// </summary>
    internal NetworkConfig NetworkConfig
    {
        get
        {
            lock (_lockNetworkConfig)
            {
                return _networkConfig;
            }
        }
        set
        {
            lock (_lockNetworkConfig)
            {
                _networkConfig = value;
            }

            // Raised after the lock is released, so handlers run without holding it, and raised on
            // each assignment, even when the same reference is set again.
            this.RaisePropertyChanged(nameof(NetworkConfig));
        }
    }

    internal bool? ConfigLoadError
    {
        get => _configLoadError;
        set => this.RaiseAndSetIfChanged(ref _configLoadError, value);
    }

    internal string SelectedPlanCode
    {
        get => _selectedPlanCode;
        set => this.RaiseAndSetIfChanged(ref _selectedPlanCode, value);
    }

    internal DeviceViewModel SelectedDownloadDevice
    {
        get => _selectedDownloadDevice;
        set => this.RaiseAndSetIfChanged(ref _selectedDownloadDevice, value);
    }
    
    internal DownloadStatus DownloadStatus
    {
        get => _downloadStatus;
        set => this.RaiseAndSetIfChanged(ref _downloadStatus, value);
    }

    internal BacktrackStatusEnum BacktrackStatus
    {
        get => _backtrackStatus;
        set => this.RaiseAndSetIfChanged(ref _backtrackStatus, value);
    }

    internal SettingsTemplateEnum SettingsSelectedTemplate
    {
        get => _settingsSelectedTemplate;
        set => this.RaiseAndSetIfChanged(ref _settingsSelectedTemplate, value);
    }

    internal bool? IsEditNickNameSuccess
    {
        get => _isEditNickNameSuccess;
        set => this.RaiseAndSetIfChanged(ref _isEditNickNameSuccess, value);
    }

    internal bool IsEditNickNameBusy
    {
        get => _isEditNickNameBusy;
        set => this.RaiseAndSetIfChanged(ref _isEditNickNameBusy, value);
    }

    internal LicenseAgreement LicenseAgreement { get; set; }

    public UserSettings UserSettings
    {
        get => _userSettings;
        private set => this.RaiseAndSetIfChanged(ref _userSettings, value);
    }

    internal UserInteractions UserInteractions { get; set; }
    public KeyPinningValidator KeyPinningValidator { get; set; }

    /// <summary>
    /// Keeps both status objects on the same state; StateAbstract.OnEntry calls this each time a
    /// state is entered.
    /// </summary>
    public void SetState(AppStates state)
    {
        ClientStatus.CurrentAppState = state;
        AppStatus.CurrentAppState = state;
    }

    public CancellationToken LogInCancellationToken => AppStatus.LogInCancellationToken;
    public CancellationToken AppCancellationToken => AppStatus.AppCancellationToken;

    /// <summary>
    /// Starts as a NullAuthSession and goes back to one on reset, so in those cases readers get an
    /// object to call into rather than null.
    /// </summary>
    internal IAuthenticatedSession AuthenticatedSession { get; private set; } = new NullAuthSession();

    public void SetAuthenticatedSession(IAuthenticatedSession session)
    {
        AuthenticatedSession = session;
        AuthenticationDetails.Update(session);
    }

    /// <summary>
    /// Details are cleared before the session is swapped back to a NullAuthSession, the reverse of
    /// the order in SetAuthenticatedSession.
    /// </summary>
    public void ResetAuthenticatedSession()
    {
        AuthenticationDetails.Reset();
        AuthenticatedSession = new NullAuthSession();
    }

    public async Task<UserSettings> LoadUserSettings()
    {
        // The user id falls back to the session's UserIdentifier only when
        // AuthenticationDetails.UserId is null, so an empty string would still be used;
        // ConfigureAwait(false) lets ClientStatus.Load run off the caller's synchronization
        // context.
        await UserSettings.LoadAsync(AuthenticationDetails.UserId ?? AuthenticatedSession.UserIdentifier).ConfigureAwait(false);
        ClientStatus.Load();
        return UserSettings;
    }

    public void UnloadUserSettings()
    {
        // Status objects are reset before the settings are unloaded.
        AppStatus.Reset();
        ClientStatus.Reset();
        UserSettings.Unload();
    }

    /// <summary>
    /// Clears both the selected device and the status, whereas ResetDownloadStatus keeps the device
    /// selection; each assignment notifies only if the value differed.
    /// </summary>
    public void ResetDownloadAll()
    {
        SelectedDownloadDevice = null;
        DownloadStatus = DownloadStatus.None;
    }

    public void ResetDownloadStatus()
    {
        DownloadStatus = DownloadStatus.None;
    }
}
