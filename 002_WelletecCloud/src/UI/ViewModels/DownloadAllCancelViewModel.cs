/*
 * Asks the user to confirm cancelling a download-all for the selected device, taken from the app
 * data context at construction. Both commands end a DownloadAllCancel metrics event with the
 * choice made and close the dialog. Confirming also sets the shared download status to
 * cancellation in progress and asks the download service to cancel.
 */
using System.Reactive;
using Caliburn.Micro;

using ReactiveUI;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;

using Splat;

namespace Welletec.Cloud.UI.ViewModels;

public class DownloadAllCancelViewModel : ReactiveViewModel
{
    private readonly AppDataContext _appDataContext;
    private readonly DownloadRepoService _downloadRepoService;
    private DeviceViewModel? _selectedDevice;

    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }


    public DeviceViewModel? SelectedDevice
    {
        get => _selectedDevice;
        set => this.RaiseAndSetIfChanged(ref _selectedDevice, value);
    }

    public DownloadAllCancelViewModel(AppDataContext appDataContext, DownloadRepoService downloadRepoService)
    {
        _appDataContext = appDataContext;
        // Read once here; a later change to SelectedDownloadDevice does not show unless
        // SelectedDevice is set again.
        _selectedDevice = appDataContext.SelectedDownloadDevice;
        _downloadRepoService = downloadRepoService;
        CancelCommand = ReactiveCommand.Create(Cancel);
        ConfirmCommand = ReactiveCommand.Create(Confirm);
    }

    private void Confirm()
    {
        // The close is not awaited, so the status change and the cancel run at once.
        TryCloseAsync(false);
        _appDataContext.DownloadStatus = DownloadStatus.DownloadCancellationInProgress;
        this.GetStartEventInfo(MetricsEvent.DownloadAllCancel)
            .End((MetricsEventProperties.SELECTION, "Yes cancel"));
        _downloadRepoService.CancelDownload();
        this.GetStartEventInfo(MetricsEvent.DownloadAll);
    }

    private void Cancel()
    {
        this.GetStartEventInfo(MetricsEvent.DownloadAllCancel)
            .End((MetricsEventProperties.SELECTION, "No go back"));
        TryCloseAsync(false);
    }
}
