/*
 * Builds the list of backtrack-capable repositories for the device-choice step, lets the user pick
 * one, and hands that pick on to the date-selection screen. On activation, repositories are loaded
 * from the backtrack service and mapped into display models, then the selection is cleared.
 * Setting an index marks exactly one item as selected and records it as the selected repository.
 * Continue copies that repository's details into the shared AppDataContext and switches the
 * conductor to the selection screen. The dialog's yes path leaves backtrack and closes the
 * conductor.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Caliburn.Micro;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.Abstractions.Backtrack;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackRepoListViewModel : BacktrackChildViewBase
{
    private readonly IWindowViewManager _windowsManager;
    private readonly IBacktrackService _backtrackService;
    private readonly AppDataContext _appDataContext;

    /// <summary>
    /// Replaced as a whole after each successful load; the items' IsSelected flags are changed in
    /// place by UpdateRepoListWithSelection.
    /// </summary>
    private ObservableCollection<BacktrackRepo> _repoList;
    private bool _repoListAvailable;
    private int _selectedRepoIndex;
    /// <summary>
    /// Set either through SelectedRepo or directly by UpdateRepoListWithSelection; ContinueImpl
    /// reads it and does nothing while it is null.
    /// </summary>
    private BacktrackRepo _selectedRepo;
    private readonly CompositeDisposable _disposables = new();

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueNoCommand { get; }
    public ReactiveCommand<Unit, Unit> DialogueYesCommand { get; }

    public ObservableCollection<BacktrackRepo> RepoList
    {
        get => _repoList;
        set => this.RaiseAndSetIfChanged(ref _repoList, value);
    }

    public bool RepoListAvailable
    {
        get => _repoListAvailable;
        set => this.RaiseAndSetIfChanged(ref _repoListAvailable, value);
    }

    public int SelectedRepoIndex
    {
        get => _selectedRepoIndex;
        // A negative index means no selection and leaves every item's flag untouched, which is how
        // OnActivate clears the choice with -1. Any non-negative value must be a valid index,
        // because it indexes RepoList directly.
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedRepoIndex, value);
            if (_selectedRepoIndex >= 0)
            {
                UpdateRepoListWithSelection(RepoList[_selectedRepoIndex]);
            }
        }
    }

    public BacktrackRepo SelectedRepo
    {
        get => _selectedRepo;
        set => this.RaiseAndSetIfChanged(ref _selectedRepo, value);
    }

    /// <summary>
    /// Walks the whole list so that only the matching item has IsSelected true, e.g. picking index
    /// 2 of four clears items 0, 1 and 3. Matching uses ==, so the argument must be an element of
    /// this list. The match is written to the backing field, which raises no change notification
    /// for SelectedRepo.
    /// </summary>
    private void UpdateRepoListWithSelection(BacktrackRepo selectedRepo)
    {
        foreach (var x in _repoList)
        {
            if (x == selectedRepo)
            {
                x.IsSelected = true;
                _selectedRepo = x;
            }
            else
            {
                x.IsSelected = false;
            }
        }
    }

    public BacktrackRepoListViewModel(
        AppDataContext appDataContext,
        IWindowViewManager windowsManager, IBacktrackService backtrackService)
    {
        _appDataContext = appDataContext;
        _windowsManager = windowsManager;
        _backtrackService = backtrackService;

        ContinueCommand = ReactiveCommand.Create(ContinueImpl);
        CancelCommand = ReactiveCommand.Create(CancelImpl);
        DialogueYesCommand = ReactiveCommand.Create(DialogueYesImpl);
        DialogueNoCommand = ReactiveCommand.Create(DialogNoImpl);
    }

    /// <summary>
    /// The spinner stays up for the whole load, and the selection is reset only after the list is
    /// built, so an earlier pick does not survive reactivation.
    /// </summary>
    protected override async void OnActivate()
    {
        base.OnActivate();
        this.CreateStartEventInfo(MetricsEvent.SelectDevice);
        ShowGlobalSpinner(true);
        await CreateUnifiedRepoList();
        SelectedRepoIndex = -1;
        SelectedRepo = null;
        ShowGlobalSpinner(false);
    }

    /// <summary>
    /// Copies the chosen repository into the shared context that the date-selection screen reads
    /// from. Nothing happens while no repository is selected.
    /// </summary>
    private void ContinueImpl()
    {
        if (SelectedRepo == null)
        {
            return;
        }

        _appDataContext.BacktrackDetails.RepositoryName = SelectedRepo.RepoName;
        _appDataContext.BacktrackDetails.RepositoryDisplayName = SelectedRepo.DisplayName;
        _appDataContext.BacktrackDetails.RepositoryDescription = SelectedRepo.RepositoryType();
        _appDataContext.BacktrackDetails.RepositoryPlatform = SelectedRepo.Platform;
        _appDataContext.BacktrackDetails.RepositoryFirstUpload = SelectedRepo.FirstUpload;
        _appDataContext.BacktrackDetails.RepositoryPlatformImage = SelectedRepo.PlatformImage;
        PublishMetricsEvent(MetricsEvent.SelectDevice, MetricsEventOperationResult.Success, true,
            ($"{MetricsEventProperties.SELECTION}", "continue"));
        this.ShowConductorWindow<BacktrackViewModel, BacktrackSelectionViewModel>();
    }

    /// <summary>
    /// Only hides the confirm dialog, leaving the user on this screen with the current selection.
    /// </summary>
    private void DialogNoImpl()
    {
        ShowConfirmDialog = false;
    }

    /// <summary>
    /// Confirms leaving backtrack: the exit is reported as a failed SelectDevice event whose
    /// selection falls back to "cancel" when Selection is empty, then the backtrack conductor is
    /// closed.
    /// </summary>
    private void DialogueYesImpl()
    {
        LeaveBacktrack(_backtrackService);
        PublishMetricsEvent(MetricsEvent.SelectDevice, MetricsEventOperationResult.Failure, true,
                ($"{MetricsEventProperties.SELECTION}",
                    string.IsNullOrEmpty(Selection) ? "cancel" : Selection));
        _windowsManager.TryCloseConductor<BacktrackViewModel>();
    }

    /// <summary>
    /// Maps a raw platform code to a localized label; both macOS spellings give the same label, and
    /// any unlisted code gives an empty string.
    /// </summary>
    private string GetPlatform(string platform)
    {
        return platform switch
        {
            "MacOS" => Strings.BacktrackRepoMacOSDevice,
            "Mac OSX" => Strings.BacktrackRepoMacOSDevice,
            "Windows" => Strings.BacktrackRepoWindowsDevice,
            "VZMOBILE" => Strings.BacktrackRepoMobileDevices,
            "VZ_TABLET" => Strings.BacktrackRepoTabletDevices,
            "VZWEB" => Strings.BacktrackRepoVZWebDevices,
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Builds one list in a fixed order: each repository that is neither mobile nor tablet as its
    /// own entry, then at most one merged mobile entry, then at most one merged tablet entry. Any
    /// failure is logged and shown as a generic error dialog, and RepoList and RepoListAvailable
    /// then keep their earlier values.
    /// </summary>
    private async Task CreateUnifiedRepoList()
    {
        try
        {
            var repoForBacktrack = new List<BacktrackRepo>();
            var repos = await _backtrackService.LoadRepositories().ConfigureAwait(false);

            // Mobile and tablet repositories are left out here because they are grouped below.
            var backtrackRepositories = repos.Where(bt => !bt.Platform.Equals("VZMOBILE") && !bt.Platform.Equals("VZ_TABLET"));
            foreach (var repository in backtrackRepositories)
            {
                var backtrackRepo = new BacktrackRepo
                {
                    RepoName = repository.Name,
                    DisplayName = repository.DisplayName,
                    Platform = GetPlatform(repository.Platform),
                    LastBacktrackDate = ConvertToLocalDateTime(repository.BacktrackDate),
                    BacktrackedToDate = ConvertToLocalDateTime(repository.RestoreToDate),
                    SizeInBytes = repository.UsageInBytes,
                    IsSelected = false,
                    FirstUpload = repository.EarliestUpdate,
                    PlatformImage = repository.DeviceTypeImage
                };
                repoForBacktrack.Add(backtrackRepo);
            }

            // All mobile repositories collapse into one entry labelled with the literal platform
            // "Mobile". The device count and summed usage cover every device, while name, dates
            // and image come from the first one; e.g. mobile repos of 100, 200 and 300 bytes give
            // NumberOfDevices 3 and SizeInBytes 600.
            var mobileRepos = repos.Where(bt => bt.Platform.Equals("VZMOBILE")).ToList();
            if (mobileRepos.Count > 0)
            {
                var firstRepo = mobileRepos.FirstOrDefault();
                var mobileRepo = new BacktrackRepo
                {
                    DisplayName = GetPlatform("VZMOBILE"),
                    Platform = "Mobile",
                    NumberOfDevices = mobileRepos.Count,
                    RepoName = firstRepo.Name,
                    LastBacktrackDate = ConvertToLocalDateTime(firstRepo.BacktrackDate),
                    BacktrackedToDate = ConvertToLocalDateTime(firstRepo.RestoreToDate),
                    SizeInBytes = mobileRepos.Sum(t => t.UsageInBytes),
                    IsSelected = false,
                    FirstUpload = firstRepo.EarliestUpdate,
                    PlatformImage = firstRepo.DeviceTypeImage
                };
                repoForBacktrack.Add(mobileRepo);
            }


            // Tablets are grouped the same way as mobile devices.
            var tabletRepos = repos.Where(bt => bt.Platform.Equals("VZ_TABLET")).ToList();
            if (tabletRepos.Count > 0)
            {
                var firstRepo = tabletRepos.FirstOrDefault();
                var tabletRepo = new BacktrackRepo
                {
                    DisplayName = GetPlatform("VZ_TABLET"),
                    Platform = "Tablet",
                    NumberOfDevices = tabletRepos.Count,
                    RepoName = firstRepo.Name,
                    LastBacktrackDate = ConvertToLocalDateTime(firstRepo.BacktrackDate),
                    BacktrackedToDate = ConvertToLocalDateTime(firstRepo.RestoreToDate),
                    SizeInBytes = tabletRepos.Sum(t => t.UsageInBytes),
                    IsSelected = false,
                    FirstUpload = firstRepo.EarliestUpdate,
                    PlatformImage = firstRepo.DeviceTypeImage
                };
                repoForBacktrack.Add(tabletRepo);
            }

            // Assigned in one step, so bindings see a single property change once every entry is
            // built.
            RepoList = new ObservableCollection<BacktrackRepo>(repoForBacktrack);
            RepoListAvailable = true;
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Failed to form backtrack enabled repositories.");
            _windowsManager.DisplayModalDialog<BacktrackViewModel, GenericErrorViewModel>(_appDataContext.LogInCancellationToken);
        }
    }

    /// <summary>
    /// Only values marked as UTC are converted to local time; null, local and unspecified values
    /// pass through unchanged.
    /// </summary>
    protected DateTime? ConvertToLocalDateTime(DateTime? utcDateTime)
    {
        DateTime? convertedDate = utcDateTime;
        if (utcDateTime?.Kind == DateTimeKind.Utc)
        {
            convertedDate = utcDateTime?.ToLocalTime();
        }

        return convertedDate;
    }
}
