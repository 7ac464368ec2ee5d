/*
 * Drives the mandatory "urgent update" card. Its visibility is recomputed whenever the
 * update-available, mandatory or failed flags change. Showing the card also pauses the
 * application, dismisses the sync-paused notification and publishes a visibility metric.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Welletec.Cloud.UI.ViewModels.SysTray.Update
{
    public class UrgentUpdateAvailableViewModel : ReactiveObject, IDisposable
	{
		readonly AppDataContext _context;
		readonly UpdateSettings _updateSettings;
		readonly UpdateStatesManager _updateStatesManager;
		readonly ObservableAsPropertyHelper<bool> _showUrgentUpdateAvailable;
		readonly UpdateMetrics _updateMetrics;

		public bool ShowUrgentUpdateAvailable => _showUrgentUpdateAvailable.Value;

		readonly CompositeDisposable _subscriptions = new();

		public UrgentUpdateAvailableViewModel(
			AppDataContext context, 
			UpdateSettings updateSettings, 
			UpdateStatesManager updateStatesManager,
			UpdateMetrics updateMetrics)
		{
			_context = context;
			_updateSettings = updateSettings;
			_updateStatesManager = updateStatesManager;
			_updateMetrics = updateMetrics;

			// The selector runs before DistinctUntilChanged, so its side effects repeat on each
			// flag change while the condition holds, even when the visible value does not change.
			this.WhenAnyValue(
					x => x._updateStatesManager.IsUpdateAvailable,
					x => x._updateStatesManager.IsMandatoryUpdateAvailable,
					x => x._updateStatesManager.IsUpdateFailed,
					(isUpdateAvailable, isMandatoryUpdateAvailable, isUpdateFailed) =>
							ShouldDisplayMandatoryCard(isUpdateAvailable, isMandatoryUpdateAvailable, isUpdateFailed))
				.DistinctUntilChanged()
				.ToProperty(this, x => x.ShowUrgentUpdateAvailable, out _showUrgentUpdateAvailable)
				.DisposeWith(_subscriptions);
		}

		private bool ShouldDisplayMandatoryCard(
			bool isUpdateAvailable, bool isMandatoryUpdateAvailable, bool isUpdateFailed)
		{
			// Requires an available, mandatory update with silent auto-update off and no failure;
			// any other combination hides the card without side effects.
			if (isUpdateAvailable && isMandatoryUpdateAvailable && !_updateSettings.IsSilentAutoUpdateEnabled && !isUpdateFailed)
			{
				// The pause task is started but not awaited, so the selector returns without
				// waiting for the pause to finish.
				_context.AppStatus.Pause(true).ConfigureAwait(false);
				_context.ClientStatus.SysTrayNotifications.Dismiss(SysTrayToastNotification.SyncPaused, true);
                _updateMetrics.PublishUpdateCardVisibility("mandatory");
                return true;
			}
			else
				return false;
		}

		public void Dispose()
		{
			_subscriptions?.Dispose();
		}
	}
}
