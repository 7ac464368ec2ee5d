/*
 * Forwards dismissals of the update-failed and update-completed toasts to the shared
 * UpdateStatesManager; only the completed-message dismissal is exposed as a bindable command.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels.SysTray.Update;

public class UpdateViewModel : ReactiveObject
{
	readonly UpdateStatesManager _updateStatesManager;

	public UpdateViewModel(UpdateStatesManager updateStatesManager)
	{
		_updateStatesManager = updateStatesManager;
		DismissUpdateMessageCommand = ReactiveCommand.Create(DismissUpdateCompletedMessage);
	}

	public void DismissUpdateFailedMessage() { _updateStatesManager.DismissNotification(SysTrayToastNotification.UpdateFailed); }

	public void DismissUpdateCompletedMessage() { _updateStatesManager.DismissNotification(SysTrayToastNotification.UpdateCompleteOrUptoDate); }

  public ReactiveCommand<Unit, Unit> DismissUpdateMessageCommand { get; }
}
