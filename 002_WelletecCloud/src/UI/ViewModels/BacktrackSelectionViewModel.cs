/*
 * Drives the date-selection step of backtrack for the repository chosen earlier, reading that
 * repository's details from the shared AppDataContext. Activation loads up to 30 daily change
 * counts and marks days before the repository's first upload as unavailable with a count of -1.
 * From those days it derives the average, maximum and date range that feed a BacktrackGraph.
 * Selecting a day fills the header texts and the number of files changed from that day onward.
 * Continue opens a confirm dialog, and confirming stores the chosen date, day span and file count
 * in the shared context before switching to the in-progress screen.
 */
using System.Reactive;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.Abstractions.Backtrack;

namespace Welletec.Cloud.UI.ViewModels;

public class BacktrackSelectionViewModel : BacktrackChildViewBase
{
    private readonly AppDataContext _appDataContext;
    private readonly IWindowViewManager _windowsManager;
    private readonly IPlatform _platform;
    private readonly IBacktrackService _backtrackService;

    private bool _showSelectedBackTrack;
    private string _showSelectedHeader;
    private string _showSelectedHeaderDesc;
    private string _filesChanged;
    private bool _isBacktrackAvailable;
    private bool _isLoaded;
    /// <summary>
    /// Built by ProcessData from the loaded days; it is not rebuilt when no days were loaded.
    /// </summary>
    public BacktrackGraph Graph;
    /// <summary>
    /// Sum of change counts over available days only; ProcessData divides it by the available day
    /// count.
    /// </summary>
    private double fileCount;
    /// <summary>
    /// Number of change-count entries consumed so far; the load stops when it reaches 30.
    /// </summary>
    private int daysUpload = 0;
    private DateTime _minDateBackTrack;
    private DateTime _maxDateBackTrack;
    private List<DayPoint> _trackDataFor30Days;
    private double _fileAverage;
    private double _maxSizeBackTrack;
    private DayPoint _selectedData;
    private bool _showSelectionConfirmDialog;
    /// <summary>
    /// Written by SelectedToTodayFilesCount on each day selection and read when the selection is
    /// confirmed, so it always reflects the last selected day.
    /// </summary>
    internal long cumulativeFileCount = 0;


    public ReactiveCommand<Unit, Unit> BackCommand { get; }
    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

    public ReactiveCommand<DayPoint, Unit> SelectionCommand { get; }

    public ReactiveCommand<Unit, Unit> DialogueCancelCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectionConfirmDialogueCancelCommand { get; }
    public ReactiveCommand<Unit, Unit> SelectionConfirmDialogueConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> DialogueConfirmCommand { get; }

    public ReactiveCommand<Unit, Unit> LearnMoreCommand { get; }

    public bool ShowSelectedBackTrack
    {
        get => _showSelectedBackTrack;
        set => this.RaiseAndSetIfChanged(ref _showSelectedBackTrack, value);
    }

    public string ShowSelectedHeader
    {
        get => _showSelectedHeader;
        set => this.RaiseAndSetIfChanged(ref _showSelectedHeader, value);
    }

    public string ShowSelectedHeaderDesc
    {
        get => _showSelectedHeaderDesc;
        set => this.RaiseAndSetIfChanged(ref _showSelectedHeaderDesc, value);
    }

    public string FilesChanged
    {
        get => _filesChanged;
        set => this.RaiseAndSetIfChanged(ref _filesChanged, value);
    }

    public bool IsBacktrackAvailable
    {
        get => _isBacktrackAvailable;
        set => this.RaiseAndSetIfChanged(ref _isBacktrackAvailable, value);
    }

    public bool IsLoaded
    {
        get => _isLoaded;
        set => this.RaiseAndSetIfChanged(ref _isLoaded, value);
    }

    public string SelectedRepoName => _appDataContext.BacktrackDetails.RepositoryName;

    public string SelectedRepoDisplayName => _appDataContext.BacktrackDetails.RepositoryDisplayName;

    public string SelectedDeviceType => _appDataContext.BacktrackDetails.RepositoryDescription;

    public string SelectedDevicePlatform => _appDataContext.BacktrackDetails.RepositoryPlatform;
    public string SelectedDevicePlatformImage => _appDataContext.BacktrackDetails.RepositoryPlatformImage;
    public int UnavailableDays { get; set; } = 0;

    /// <summary>
    /// Read from the shared context on every access, so when IsBeforeOnBoarding moves the first
    /// upload back, later days in the same load see the new date.
    /// </summary>
    private DateTime? RepoFirstUploaded => _appDataContext.BacktrackDetails.RepositoryFirstUpload;

    /// <summary>
    /// ProcessData uses the list and counters that LoadData fills, so the two must run in this
    /// order; IsLoaded turns true only after both have finished.
    /// </summary>
    protected override async void OnActivate()
    {
        base.OnActivate();
        IsLoaded = false;
        this.CreateStartEventInfo(MetricsEvent.SelectDate);
        ShowGlobalSpinner(true);
        await LoadData();
        ProcessData();
        ShowGlobalSpinner(false);
        IsLoaded = true;
    }

    public BacktrackSelectionViewModel(
        AppDataContext appDataContext, IWindowViewManager windowViewManager,
        IBacktrackService backtrackService, IPlatform platform)
    {
        _appDataContext = appDataContext;
        _windowsManager = windowViewManager;
        _platform = platform;
        _backtrackService = backtrackService;

        BackCommand = ReactiveCommand.Create(BackImpl);
        ContinueCommand = ReactiveCommand.Create(ContinueImpl);
        SelectionCommand = ReactiveCommand.Create<DayPoint>(SelectionImpl);
        LearnMoreCommand = ReactiveCommand.Create(LearnMoreCommandImpl);
        DialogueConfirmCommand = ReactiveCommand.Create(DialogueConfirmImpl);
        DialogueCancelCommand = ReactiveCommand.Create(DialogCancelImpl);
        SelectionConfirmDialogueCancelCommand = ReactiveCommand.Create(SelectionConfirmDialogCancelImpl);
        SelectionConfirmDialogueConfirmCommand = ReactiveCommand.Create(SelectionConfirmDialogueConfirmImpl);

    }

    /// <summary>
    /// Keeps at most 30 entries in service order. On failure the error is logged and a generic
    /// error dialog is shown; the list may then be empty or partial, and ProcessData works with
    /// what is there.
    /// </summary>
    private async Task LoadData()
    {
        try
        {
            _trackDataFor30Days = new List<DayPoint>();
            daysUpload = 0;
            UnavailableDays = 0;
            fileCount = 0;
            _maxSizeBackTrack = 0;
            var result = await _backtrackService.LoadChangeCounts(SelectedRepoName);

            foreach (BacktrackChangeCount change in result)
            {
                daysUpload++;
                // The maximum is taken before a day can be marked unavailable, so counts on days
                // before the first upload still raise MaxSizeBackTrack.
                StoreMaxChangeCount(change);

                if (IsBeforeOnBoarding(change))
                {
                    UnavailableDays++;
                    // -1 marks the day as unavailable; ProcessData checks the newest day for this
                    // marker.
                    change.Count = -1;
                }
                else
                {
                    fileCount += change.Count;
                }

                _trackDataFor30Days.Add(new DayPoint(change.Date, change.Count));

                // daysUpload and UnavailableDays are fields and are reset at the start of each
                // load, so a second activation starts from zero.
                if (daysUpload == 30)
                {
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Failed to load data.");
            _windowsManager.DisplayModalDialog<BacktrackViewModel, GenericErrorViewModel>(_appDataContext.LogInCancellationToken);
        }
    }

    /// <summary>
    /// A day counts as before onboarding when it lies at least one whole day before the first
    /// upload. If such a day still has changes, the first upload moves back to it in the shared
    /// context and the day counts as available. E.g. with the first upload on the 10th, 3 changes
    /// on the 5th move it to the 5th, and a later 6th with 0 changes gives Days = -1, so it is
    /// available too.
    /// </summary>
    private bool IsBeforeOnBoarding(BacktrackChangeCount change)
    {
        var isBeforeOnBoarding = RepoFirstUploaded.HasValue && (RepoFirstUploaded.Value - change.Date).Days > 0;
        if (change.Count > 0 && isBeforeOnBoarding)
        {
            _appDataContext.BacktrackDetails.RepositoryFirstUpload = change.Date;
            return false;
        }

        return isBeforeOnBoarding;
    }

    /// <summary>
    /// Writes the backing field directly, so no change notification for MaxSizeBackTrack is raised
    /// here.
    /// </summary>
    private void StoreMaxChangeCount(BacktrackChangeCount change)
    {
        if (change.Count > _maxSizeBackTrack)
        {
            _maxSizeBackTrack = change.Count;
        }
    }

    /// <summary>
    /// Treats the first entry as the earliest date and the last as the newest. Available days are
    /// 30 minus the unavailable ones, even when fewer than 30 were loaded; e.g. 5 unavailable days
    /// and 250 files give 250 / 25 = 10. The last graph argument is true only when no day is
    /// unavailable.
    /// </summary>
    private void ProcessData()
    {
        if (_trackDataFor30Days.Count > 0)
        {
            _minDateBackTrack = _trackDataFor30Days.First().Date;
            _maxDateBackTrack = _trackDataFor30Days.Last().Date;
            var availableDays = TotalBackTrackDays() - UnavailableDays;
            FileAverage = fileCount / availableDays;
            Graph = new BacktrackGraph(TotalBackTrackDays(), FileAverage, TrackDataFor30Days, MaxSizeBackTrack,
                _minDateBackTrack, _maxDateBackTrack, availableDays >= TotalBackTrackDays());

            // Backtrack becomes available only when the newest day is not marked -1; nothing in
            // this class sets the flag back to false.
            var lastItem = _trackDataFor30Days.LastOrDefault();
            if (lastItem!.Count != -1)
            {
                IsBacktrackAvailable = true;
            }
        }
    }

    private void LearnMoreCommandImpl()
    {
        _platform.OpenWebPage(_appDataContext.NetworkConfig.Carriers.BacktrackRecoverURL);
    }

    /// <summary>
    /// Works on a copy of the tapped point. FilesModified also updates cumulativeFileCount as a
    /// side effect.
    /// </summary>
    private void SelectionImpl(DayPoint rewindSelectionCustomVM)
    {
        ShowSelectedBackTrack = true;
        var dayPoint = new DayPoint(rewindSelectionCustomVM.Date, rewindSelectionCustomVM.Count);
        SelectedData = dayPoint;
        ShowSelectedHeader = SelectedHeader(dayPoint);
        ShowSelectedHeaderDesc = SelectedDate(dayPoint);
        FilesChanged = FilesModified(dayPoint);
    }

    /// <summary>
    /// Fixed window length that matches the 30-entry cap in LoadData.
    /// </summary>
    public int TotalBackTrackDays()
    {
        return 30;
    }

    public List<DayPoint> TrackDataFor30Days
    {
        get => _trackDataFor30Days;
        set => this.RaiseAndSetIfChanged(ref _trackDataFor30Days, value);
    }


    public double FileAverage
    {
        get => _fileAverage;
        set => this.RaiseAndSetIfChanged(ref _fileAverage, value);
    }

    public double MaxSizeBackTrack
    {
        get => _maxSizeBackTrack;
        set => this.RaiseAndSetIfChanged(ref _maxSizeBackTrack, value);
    }


    public DayPoint SelectedData
    {
        get => _selectedData;
        set => this.RaiseAndSetIfChanged(ref _selectedData, value);
    }

    public bool ShowSelectionConfirmDialog
    {
        get => _showSelectionConfirmDialog;
        set => this.RaiseAndSetIfChanged(ref _showSelectionConfirmDialog , value);
    }

    public long FilesModifiedCount { get; set; }

    /// <summary>
    /// A date three days before today, with no time part, gives "Backtrack 3 days."; only a span of
    /// exactly 1 takes the singular form.
    /// </summary>
    internal string SelectedHeader(DayPoint dayPoint)
    {
        var daysAgo = DateTime.Today.Subtract(dayPoint.Date).TotalDays;
        return daysAgo != 1 ? $"Backtrack {daysAgo} days." : $"Backtrack {daysAgo} day.";
    }

    /// <summary>
    /// The range runs from the selected day to yesterday, and both dates are formatted with the
    /// current culture's month names.
    /// </summary>
    internal string SelectedDate(DayPoint dayPoint)
    {
        return dayPoint.Date.ToString("MMM dd, yyyy") + " - " + YesterdayDate;
    }

    internal string YesterdayDate
    {
        get
        {
            DateTime date = DateTime.Today;
            date = date.AddDays(-1.0);
            return date.ToString("MMM dd, yyyy");
        }
    }

    /// <summary>
    /// The singular resource string is used only when the count is exactly 1; zero and every other
    /// value use the plural one.
    /// </summary>
    internal string FilesModified(DayPoint dayPoint)
    {
        var cumulativeFileCount = SelectedToTodayFilesCount(dayPoint);
        return cumulativeFileCount != 1
            ? string.Format(Strings.BacktrackToolbarBarInPogressHeaderText2, cumulativeFileCount)
            : string.Format(Strings.BacktrackToolbarBarInPogressSingluarHeaderText2,
                cumulativeFileCount);
    }
    /// <summary>
    /// Sums every loaded day on or after the selected date, so selecting the oldest day sums all
    /// entries; days marked -1 are added as -1. The result is stored in the field as well as
    /// returned.
    /// </summary>
    private long SelectedToTodayFilesCount(DayPoint dayPoint)
    {
        cumulativeFileCount = 0;
        foreach (var point in TrackDataFor30Days.Where(dp => dp.Date >= dayPoint.Date))
        {
            cumulativeFileCount += point.Count;
        }
        return cumulativeFileCount;
    }




    /// <summary>
    /// The cast truncates the span to whole days.
    /// </summary>
    internal (string, string) NumberOfDays(DayPoint dayPoint)
    {
        var daysAgo = (int)DateTime.Today.Subtract(dayPoint.Date).TotalDays;
        var dayPointText = daysAgo == 1 ? "Day" : "Days";
        return ($"{daysAgo}", dayPointText);
    }

    /// <summary>
    /// Going back is reported as a failed SelectDate event with selection "back" before returning
    /// to the repository list.
    /// </summary>
    private void BackImpl()
    {
        PublishMetricsEvent(MetricsEvent.SelectDate, MetricsEventOperationResult.Failure, false,
                ($"{MetricsEventProperties.SELECTION}", "back"));
        this.ShowConductorWindow<BacktrackViewModel, BacktrackRepoListViewModel>();
    }

    /// <summary>
    /// Starts the ConfirmDetails event here; the confirm and cancel handlers report its outcome.
    /// </summary>
    private void ContinueImpl()
    {
        PublishMetricsEvent(MetricsEvent.SelectDate, MetricsEventOperationResult.Success, true,
            ($"{MetricsEventProperties.SELECTION}", "continue"));
        this.CreateStartEventInfo(MetricsEvent.ConfirmDetails);
        ShowSelectionConfirmDialog = true;
    }

    private void DialogCancelImpl()
    {
        ShowConfirmDialog = false;
    }

    /// <summary>
    /// Closing the confirm dialog reports ConfirmDetails as failed, with Selection or "cancel", and
    /// keeps the chosen day.
    /// </summary>
    private void SelectionConfirmDialogCancelImpl()
    {
            PublishMetricsEvent(MetricsEvent.ConfirmDetails, MetricsEventOperationResult.Failure, false,
                ($"{MetricsEventProperties.SELECTION}",
                    string.IsNullOrEmpty(Selection) ? "cancel" : Selection));
        ShowSelectionConfirmDialog = false;
    }

    /// <summary>
    /// A day must have been selected, since SelectedData is dereferenced here. The days value is
    /// the whole-day span, e.g. 7 for a date seven days before today.
    /// </summary>
    private void SelectionConfirmDialogueConfirmImpl()
    {
        _appDataContext.BacktrackStatus = BacktrackStatusEnum.InProgress;
        _appDataContext.BacktrackDetails.FilesModifiedCount = cumulativeFileCount;
        _appDataContext.BacktrackDetails.SelectedDate = SelectedData.Date;
        _appDataContext.BacktrackDetails.BackTrackDays = (long)DateTime.Today.Subtract(SelectedData.Date).TotalDays;
        PublishMetricsEvent(MetricsEvent.ConfirmDetails, MetricsEventOperationResult.Success, true,
            ($"{MetricsEventProperties.SELECTION}", "continue"));
        this.ShowConductorWindow<BacktrackViewModel, BacktrackInProgressViewModel>();
    }

    /// <summary>
    /// Leaves backtrack entirely: the exit is reported as a failed SelectDate event, then the whole
    /// conductor is closed.
    /// </summary>
    private void DialogueConfirmImpl()
    {
        LeaveBacktrack(_backtrackService);
        PublishMetricsEvent(MetricsEvent.SelectDate, MetricsEventOperationResult.Failure, true,
                ($"{MetricsEventProperties.SELECTION}",
                    string.IsNullOrEmpty(Selection) ? "cancel" : Selection));
        _windowsManager.TryCloseConductor<BacktrackViewModel>();
    }


}
