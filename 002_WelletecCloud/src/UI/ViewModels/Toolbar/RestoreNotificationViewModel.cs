/*
 * Toolbar card for restore outcomes. OnNotification maps the restore success, error and
 * no-disk-space notifications to RestoreState and leaves it unchanged for any other notification.
 * Retry resets onboarding to NotStarted and runs the See Plans action. Dismiss removes
 * restore-complete notifications from the sys tray list. Both record a metric whose reason depends
 * on the current state.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class RestoreNotificationViewModel : BaseNotificationViewModel
	{
		private readonly ClientStatus _clientStatus;
		private readonly UserSettings _userSettings;
		private readonly CommandItemActions _commandItemActions;

		private RestoreStates _notification;
		public RestoreStates RestoreState
		{
			get => _notification;
			private set => this.RaiseAndSetIfChanged(ref _notification, value);
		}

		public RestoreNotificationViewModel(ClientStatus clientStatus, CommandItemActions commandItemActions, UserSettings userSettings)
		{
			_clientStatus = clientStatus;
			_commandItemActions = commandItemActions;
			_userSettings = userSettings;
		}

		public override void OnNotification(SysTrayToastNotification notification)
		{
			if ((Enumeration)notification == SysTrayToastNotification.RestoreSuccess)
			{
				RestoreState = RestoreStates.Completed;
			}
			else if ((Enumeration)notification == SysTrayToastNotification.RestoreError)
			{
				RestoreState = RestoreStates.Error;
			}
			else if ((Enumeration)notification == SysTrayToastNotification.RestoreErrorNoDiskSpace)
			{
				RestoreState = RestoreStates.DiskNoSpace;
			}
		}

		protected override void OnActivated(CompositeDisposable disposables)
		{
			this.Log().Debug("Activated RestoreNotificationViewModel");

			base.OnActivated(disposables);
			
			// RetryCommand is built on each activation, so it is null before the first one.
			RetryCommand = new("Retry", Strings.ToolbarRetryText, () => OnRetry());
		}

		public CommandItem RetryCommand { get; private set; }

		/// <summary>
		/// async void, so the command callback does not wait for OnSeePlans to finish.
		/// </summary>
		private async void OnRetry()
		{
			// The reason is something-went-wrong only for Error; every other state, including
			// Completed, reports not-enough-space.
			this.CreateSingleEventInfo(MetricsEvent.RestoreCard, (MetricsEventProperties.ACTION, Constants.RETRY),
				(MetricsEventProperties.REASON, RestoreState == RestoreStates.Error ? Constants.SOMETHING_WENT_WRONG : Constants.NOT_ENOUGH_SPACE)
			);
			// Onboarding is reset before See Plans runs.
			_userSettings.OnBoardingStatus = OnBoardingStatus.NotStarted;
			await _commandItemActions.OnSeePlans();
		}

		protected override void OnDismiss()
		{
			this.CreateSingleEventInfo(MetricsEvent.RestoreCard, (MetricsEventProperties.ACTION, Constants.DISMISS), 
				(MetricsEventProperties.REASON, RestoreState == RestoreStates.Error ? Constants.SOMETHING_WENT_WRONG : Constants.NOT_ENOUGH_SPACE)
			);
			// Removes every sys tray notification marked as restore-complete, not only the one
			// this card shows.
			_clientStatus.SysTrayNotifications.Remove(x => x.IsRestoreComplete);
		}
	}
}
