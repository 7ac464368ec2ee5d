/*
 * Shared base for the child view models of the backtrack flow. It holds the confirm-dialog flag
 * and the selection as observable properties. Cancelling only opens the confirm dialog.
 * LeaveBacktrack ends backtrack state through the service. PublishMetricsEvent closes a started
 * metrics event, and on failure it can also close the parent Backtrack transaction with a failure
 * result.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Backtrack;
using Welletec.Cloud.UI.Views;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using Welletec.Cloud.SharedModel.ViewModels;

namespace Welletec.Cloud.UI.ViewModels
{
    public class BacktrackChildViewBase : ReactiveViewModel, ICanDisplayModal, IEnableMetricsEventManager, IEnableLogger
    {
        private bool _showConfirmDialog;

        /// <inheritdoc/>
        public bool ShowConfirmDialog
        {
            get => _showConfirmDialog;
            set => this.RaiseAndSetIfChanged(ref _showConfirmDialog, value);
        }

        private string _selection;

        /// <inheritdoc/>
        public string Selection
        {
            get => _selection;
            set => this.RaiseAndSetIfChanged(ref _selection, value);
        }

        /// <inheritdoc/>
        public void CancelImpl()
        {
            // Nothing is cancelled here; the confirm dialog decides what happens next.
            ShowConfirmDialog = true;
        }

        /// <summary>
        /// Cleanup on leaving backtrack mode.
        /// </summary>
        /// <param name="backtrackService"></param>
        protected async void LeaveBacktrack(IBacktrackService backtrackService)
        {
            try
            {
                // Leave backtrack state.
                await backtrackService.LeaveBacktrackState();
            }
            catch (Exception ex)
            {
                this.Log().Info("Exception occured on Backtrack Complete.", ex);
            }
        }

        #region Metrics

        /// <inheritdoc/>
        public void PublishMetricsEvent(MetricsEvent eventName, MetricsEventOperationResult result, bool endParentTransaction, params (string PropertyKey, object PropertyValue)[] properties)
        {
            var eventInfo = this.GetStartEventInfo(eventName);

            if (eventInfo != null)
            {
                // Only Success and Failure end the event; any other result leaves it open.
                if (result == MetricsEventOperationResult.Success)
                {
                    eventInfo.End(properties);
                }
                else if (result == MetricsEventOperationResult.Failure)
                {
                    eventInfo.EndWithFailure(properties);
                }
            }

            if (result == MetricsEventOperationResult.Failure)
            {
                if (endParentTransaction)
                {
                    // On failure with endParentTransaction set, the Backtrack parent event is also
                    // ended as failed. Its DROP_SCREEN property is set to the failing event's
                    // display name.
                    var parentEventInfo = this.GetStartEventInfo(MetricsEvent.Backtrack);

                    if (parentEventInfo != null)
                    {
                        parentEventInfo.EndWithFailure((MetricsEventProperties.DROP_SCREEN, eventName.DisplayName));
                    }
                }
            }
        }

        #endregion
    }
}
