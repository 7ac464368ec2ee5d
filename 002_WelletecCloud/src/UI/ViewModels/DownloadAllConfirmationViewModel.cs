/*
 * Runs the confirm-or-cancel dialog for downloading everything stored on one device, and drives
 * the download itself when confirmed. The constructor starts the DownloadAllConfirm metrics event.
 * FetchArguments then receives the device and records its type, size and file count on that event,
 * so it must run before either command, since Confirm uses the device it stores. Confirm closes
 * the dialog, publishes the device and an in-progress status on the shared AppDataContext, and
 * awaits DownloadRepoService. It then maps the result to a final status, a tray toast and a
 * DownloadAll metrics outcome. Cancel closes the dialog and records both events as declined with
 * zero counts.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.Cloud.UI.Views;
using Welletec.Cloud.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using ReactiveUI.Legacy;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using System.Reactive;
using System.Threading;
using System.Web;

namespace Welletec.Cloud.UI.ViewModels
{
    public class DownloadAllConfirmationViewModel : ReactiveViewModel, IParams
    {
        private DeviceViewModel _selectedDevice;
        private readonly AppDataContext _appDataContext;
        private readonly ToolbarManager _toolbarManager;
        private readonly DownloadRepoService _downloadRepoService;
        #region Commands

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
        #endregion

        #region Members
        public DeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set => this.RaiseAndSetIfChanged(ref _selectedDevice, value);
        }
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        #endregion

        #region Constructor

        public DownloadAllConfirmationViewModel(AppDataContext appDataContext,
            ToolbarManager toolbarManager, DownloadRepoService downloadRepoService)
        {
            this.CreateStartEventInfo(MetricsEvent.DownloadAllConfirm);
            _appDataContext = appDataContext;
            _toolbarManager = toolbarManager;
            _downloadRepoService = downloadRepoService;
            CancelCommand = ReactiveCommand.Create(Cancel);
            ConfirmCommand = ReactiveCommand.CreateFromTask(Confirm);
        }

        #endregion

        public void FetchArguments<T>(T param)
        {
            // The parameter is cast through object; anything that is not a DeviceViewModel becomes
            // null, and the property reads below then throw a NullReferenceException.
            SelectedDevice = (object)param as DeviceViewModel;
            this.GetStartEventInfo(MetricsEvent.DownloadAllConfirm).AddProperties(
            (MetricsEventProperties.DOWNLOAD_ALL_CONFIRM_SELECTION, "Confirm"),
            (MetricsEventProperties.DOWNLOAD_ALL_REPO_TYPE, SelectedDevice.DeviceType),
            (MetricsEventProperties.DOWNLOAD_ALL_REPO_SIZE, SelectedDevice.Storage),
            (MetricsEventProperties.DOWNLOAD_ALL_REPO_FILE_COUNT, SelectedDevice.ChildItemsCount));
        }

        #region Members
        private async Task Confirm()
        {
            // The close is started but not awaited, so the dialog begins closing while the rest of
            // the download runs from this command.
            TryCloseAsync(false);
            this.GetStartEventInfo(MetricsEvent.DownloadAllConfirm).End(
            (MetricsEventProperties.DOWNLOAD_ALL_CONFIRM_SELECTION, "Confirm"));
            // From here on the outcome is reported only through AppDataContext status and tray
            // toasts, since the dialog is already closing.
            _appDataContext.SelectedDownloadDevice = SelectedDevice;
            _appDataContext.DownloadStatus = DownloadStatus.DownloadInprogress;
            _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.DownAllInProgress);
            _toolbarManager.ShowToolbar();
            try
            {
                // Stop the download-all run if the user has already requested cancellation
                if (_appDataContext.DownloadStatus == DownloadStatus.DownloadCancellationInProgress)
                {
                    ShowDownloadCancelled();
                    return;
                }
                // Returns an overall status plus counts of items that succeeded and failed;
                // ConfigureAwait(false) means the code after it may continue off the UI thread.
                var (response, successCount, failureCount) = await _downloadRepoService.DownloadAllContentByRepository(_selectedDevice, new CancellationTokenSource()).ConfigureAwait(false);
                IMetricsEventInfo metricsEvent = this.GetStartEventInfo(MetricsEvent.DownloadAll);
                if (response == DownloadServiceStatus.Failed)
                {
                    ShowDownloadFailed();
                    metricsEvent.EndWithFailure(
                        (MetricsEventProperties.DOWNLOAD_ALL_SUCCESS_COUNT, successCount),
                        (MetricsEventProperties.DOWNLOAD_ALL_FAILURE_COUNT, failureCount));
                }
                else if (response == DownloadServiceStatus.Cancelled)
                {
                    ShowDownloadCancelled();
                    metricsEvent.EndWithFailure(
                        (MetricsEventProperties.REASON, "User cancelled"),
                        (MetricsEventProperties.DOWNLOAD_ALL_FAILURE_COUNT, failureCount),
                        (MetricsEventProperties.DOWNLOAD_ALL_SUCCESS_COUNT, successCount));
                }
                else
                {
                    metricsEvent.End(
                        (MetricsEventProperties.DOWNLOAD_ALL_FAILURE_COUNT, failureCount),
                        (MetricsEventProperties.DOWNLOAD_ALL_SUCCESS_COUNT, successCount));
                    _appDataContext.DownloadStatus = DownloadStatus.DownloadCompleted;
                    // The in-progress toast is removed before the completion toast is shown, the
                    // same order the failure and cancel helpers use.
                    _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.DownAllInProgress);
                    _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.DownloadComplete);
                }
                // Reopens the toolbar if it was closed while the download ran, whichever outcome
                // was reached.
                if (!_toolbarManager.IsToolbarActive)
                {
                    _toolbarManager.ShowToolbar();
                }
            }
            catch (Exception)
            {
                ShowDownloadFailed();
            }
        }

        /// <summary>
        /// Declining records the confirmation choice as Cancel and ends the DownloadAll event as a
        /// failure with zero successes and zero failures, since nothing was downloaded, then closes
        /// the dialog.
        /// </summary>
        private void Cancel()
        {
            this.GetStartEventInfo(MetricsEvent.DownloadAllConfirm).End(
            (MetricsEventProperties.DOWNLOAD_ALL_CONFIRM_SELECTION, "Cancel"));

            this.GetStartEventInfo(MetricsEvent.DownloadAll).EndWithFailure(
                (MetricsEventProperties.REASON, "User canceled"),
                (MetricsEventProperties.DOWNLOAD_ALL_SUCCESS_COUNT, 0),
                (MetricsEventProperties.DOWNLOAD_ALL_FAILURE_COUNT, 0));
            TryCloseAsync(false);
        }

        /// <summary>
        /// Both helpers set the shared status, drop the in-progress toast and show the outcome
        /// toast; Confirm calls them for the failed, cancelled and exception paths.
        /// </summary>
        private void ShowDownloadFailed()
        {
            _appDataContext.DownloadStatus = DownloadStatus.DownloadFailed;
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.DownAllInProgress);
            _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.DownloadFailed);
        }

        private void ShowDownloadCancelled()
        {
            _appDataContext.DownloadStatus = DownloadStatus.DownloadCancelled;
            _appDataContext.ClientStatus.SysTrayNotifications.Remove(SysTrayToastNotification.DownAllInProgress);
            _appDataContext.ClientStatus.SysTrayNotifications.Show(SysTrayToastNotification.DownAllCancelled);
        }

        #endregion
    }
}
