/*
 * Toolbar view for update notifications. Each incoming notification is mapped to one of three
 * states: Completed, Failed, or InProgress for anything else. Release-notes visibility is
 * refreshed on each notification. Activation builds the retry, dismiss, and help commands. The
 * silent auto-update toggle reads and writes through the update states manager, so the manager
 * holds the value that counts. Dismissing an available update first reports the dismissal and then
 * tells the manager to hide it.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Splat;
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class UpdateNotificationViewModel : BaseUpdateNotificationViewModel
{
    /// <summary>
    /// Backs UpdateState and holds the state chosen by OnNotification.
    /// </summary>
    private UpdateStates _notification;

    private bool _silentAutoUpdateEnabled;

    public UpdateStates UpdateState
    {
        get => _notification;
        set => this.RaiseAndSetIfChanged(ref _notification, value);
    }

    /// <summary>
    /// The getter reads from the states manager and the setter compares against that stored value,
    /// so EnableSilentUpdate is only called when the stored value differs.
    /// </summary>
    public bool SilentAutoUpdateEnabled
    {
        get => _updateStatesManager.IsSilentUpdateEnabled();
        set
        {
            if (SilentAutoUpdateEnabled != value)
            {
                _silentAutoUpdateEnabled = value;
                _updateStatesManager.EnableSilentUpdate(value);

                // The change is raised only after the manager has stored the value, so a binding
                // that reads the getter again sees the new setting.
                this.RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// These commands are built in OnActivated and stay null until the first activation.
    /// </summary>
    public CommandItem RetryCommand { get; private set; }
    public CommandItem DismissFailedUpdateCommand { get; private set; }
    public CommandItem DismissSucessCommand { get; private set; }
    public CommandItem OpenHelpCommand { get; private set; }
    
    private readonly CommandItemActions _commandItemActions;

    public UpdateNotificationViewModel(UpdateInstaller updateInstaller
        , UpdateAvailableViewModel updateAvailableViewModel
        , IWindowViewManager vmWindowManager
        , UpdateStatesManager updateStatesManager
        , UpdateMetrics updateMetrics
        , CommandItemActions commandItemActions) : base(updateInstaller, updateAvailableViewModel, vmWindowManager, updateStatesManager, updateMetrics)
    {
        _commandItemActions = commandItemActions;
    }

    protected override void OnActivated(CompositeDisposable disposables)
    {
        this.Log().Debug($"Activated UpdateNotificationViewModel");

        base.OnActivated(disposables);

        // All four commands are rebuilt on each activation and receive that activation's
        // disposables.
        RetryCommand = new CommandItem("Retry", "Retry", OnFailedRetry, disposables);
        DismissFailedUpdateCommand = new CommandItem("DismissFailedUpdate", "DismissFailedUpdate", DismissFailedUpdate, disposables);
        DismissSucessCommand = new CommandItem("DismissSucessCommand", "DismissSucessCommand", DismissSuccess, disposables);
        OpenHelpCommand = new CommandItem("OpenHelp", "OpenHelp", OpenHelp, disposables);
    }

    protected override void OnDismiss()
    {
        // The "available" dismissal is reported with false before the manager hides the
        // update-available notification.
        _updateAvailableViewModel.PublishToKibana("available", false);

        _updateStatesManager.DismissUpdateAvailableNotification();
    }

    /// <summary>
    /// When silent update is on, that setting is passed to the manager again before installing.
    /// Then the view action is recorded and the install runs with a progress bar under the
    /// "available" source.
    /// </summary>
    protected override void OnUpdate()
    {
        if (SilentAutoUpdateEnabled)
        {
            _updateStatesManager.EnableSilentUpdate(SilentAutoUpdateEnabled);
        }

        _updateMetrics.PublishUpdateViewUpdate("available", true);
        _updateInstaller.UpdateWithProgressBar("available", true);
    }

    /// <summary>
    /// The base handling runs first. After it, UpdateCompleteOrUptoDate maps to Completed,
    /// UpdateFailed maps to Failed, and every other notification maps to InProgress.
    /// </summary>
    public override void OnNotification(SysTrayToastNotification notification)
    {
        base.OnNotification(notification);

        IsReleaseNotesEnabled = _updateStatesManager.GetReleaseNotesStatus();

        if (notification == SysTrayToastNotification.UpdateCompleteOrUptoDate)
        {
            UpdateState = UpdateStates.Completed;
            return;
        }

        if (notification == SysTrayToastNotification.UpdateFailed)
        {
            UpdateState = UpdateStates.Failed;
            return;
        }

        UpdateState = UpdateStates.InProgress;

    }

    private void OpenHelp()
    {
        // Opens help for the update-failed case and records it as a contact-support event.
        _commandItemActions.OnHelp(Constants.UPDATE_FAILED,MetricsEvent.ContactSupport);
    }

    private void DismissSuccess()
    {
        _updateStatesManager.DismissNotification(Notification);
    }

    /// <summary>
    /// Retry records the action metric, publishes true for the failed view, and then starts a
    /// manual update under the "fallback" source.
    /// </summary>
    private void OnFailedRetry()
    {
        this.CreateSingleEventInfo(MetricsEvent.UpdateFailedShown, (MetricsEventProperties.ACTION, Constants.RETRY));
        _updateMetrics.PublishFailedViewDismissOrUpdate(true);
        _updateInstaller.UpdateManually("fallback", true);
    }

    /// <summary>
    /// This is the opposite of retry. It publishes false for the failed view and then dismisses the
    /// notification this view last received.
    /// </summary>
    private void DismissFailedUpdate()
    {
        _updateMetrics.PublishFailedViewDismissOrUpdate(false);
        _updateStatesManager.DismissNotification(Notification);
    }
}
