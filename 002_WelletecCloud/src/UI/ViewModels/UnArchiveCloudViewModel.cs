/*
 * Offers two ways out of an archived cloud account: start fresh with the current plan, or restore
 * the archive first. Both paths confirm the plan captured at construction, record a metrics event
 * carrying the archive usage in bytes, and close the view. A restore that fails also raises an
 * error flag and a modal error dialog before continuing. A cancelled restore stops without
 * confirming, recording or closing.
 */
using System;
using System.Reactive;
using System.Threading;

using ReactiveUI;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.SharedModel.ViewModels.Helpers;


namespace Welletec.Cloud.UI.ViewModels
{
    public class UnArchiveCloudViewModel :
        ReactiveViewModel, IEnableMetricsEventManager
    {
        // Fields.
        private IWindowViewManager _windowsManager;
        private IStoragePlanProvider _storagePlanProvider;
        private AppDataContext _appDataContext;
        /// <summary>
        /// Plan read once from client status at construction and passed to both ConfirmSelection
        /// and RestoreAccount.
        /// </summary>
        private IStoragePlan StoragePlan;
        private bool _showErrorDialog;

        // Properties.
        public bool ShowErrorDialog
        {
            get => _showErrorDialog;
            set => this.RaiseAndSetIfChanged(ref _showErrorDialog, value);
        }

        // Commands.
        public ReactiveCommand<Unit, Unit> StartFreshCommand { get; }
        public ReactiveCommand<Unit, Unit> UnArchiveCommand { get; }

        /// <summary>
        /// Archive usage is formatted to one decimal place and inserted into the localized text.
        /// </summary>
        public string ArchiveText => string.Format(Strings.PlanSelectionCloudArchiveSubText,
            ByteSizeHelper.HumanizeByteWithoutSpace(DecimalPlaces.OneDecimal, _storagePlanProvider.ArchivePlanUsage));

        public UnArchiveCloudViewModel(IWindowViewManager windowsManager, AppDataContext appDataContext, 
            IStoragePlanProvider plansProvider)
        {
            _windowsManager = windowsManager;
            _appDataContext = appDataContext;
            _storagePlanProvider = plansProvider;
            this.StoragePlan = appDataContext.ClientStatus.CurrentPlanInfo;
            // Starts raised when the provider reports a multi-archive account.
            ShowErrorDialog = _storagePlanProvider.MultiArchiveAccountExists;
            this.StartFreshCommand = ReactiveCommand.Create(this.StartFresh);
            this.UnArchiveCommand = ReactiveCommand.Create(this.UnArchive);
        }

        private void StartFresh()
        {
            // Confirms the plan without restoring anything, and always records a success event.
            this._storagePlanProvider.ConfirmSelection(this.StoragePlan);
            this.CreateSingleEventInfo(MetricsEvent.RecoverArchiveFresh,
                MetricsEventOperationResult.Success,
                (MetricsEventProperties.REPOSITORY_BYTES, this._storagePlanProvider.ArchivePlanUsage));
            this.TryCloseAsync();
        }

        /// <summary>
        /// Async void: a cancelled RestoreAccount stops the flow, and any other exception counts as a failed restore.
        /// </summary>
        private async void UnArchive()
        {
            this.ShowGlobalSpinner(true);
            // The login token is shared by the restore call and the error dialog.
            CancellationToken ct = _appDataContext.LogInCancellationToken;
            bool result;
            try
            {
                result = await this._storagePlanProvider.RestoreAccount(this.StoragePlan, ct);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the spinner is hidden and the view stays open, with no
                // confirmation, metric or close.
                ShowGlobalSpinner(false);
                return;
            }
            catch (Exception)
            {
                result = false;
            }
           
            ShowGlobalSpinner(false);
            // A false result and any other exception both land here.
            if (result == false)
            {
                ShowErrorDialog = true;
                _windowsManager.DisplayModalDialog<UnArchiveCloudViewModel, UnArchiveErrorViewModel>(ct);
            }
           
            // Runs after both success and failure, so the plan is confirmed even when the restore
            // failed.
            this._storagePlanProvider.ConfirmSelection(this.StoragePlan);
            this.CreateSingleEventInfo(MetricsEvent.RecoverArchiveRecover, result ? MetricsEventOperationResult.Success : MetricsEventOperationResult.Failure,
                (MetricsEventProperties.REPOSITORY_BYTES, this._storagePlanProvider.ArchivePlanUsage));
            this.TryCloseAsync();
        }
    }
}
