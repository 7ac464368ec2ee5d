/*
 * Syncing notification card that hosts the injected ProgressBarViewModel as a child for the view,
 * picks its header from UserSettings on activation, and exposes the shared Pause command.
 */
using System.Linq.Expressions;
using System.Reactive.Disposables;
using Welletec.CrossCutting;
using ReactiveUI;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.Models;
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class SyncingNotificationViewModel : BaseSyncingPhaseViewModel
    {
        readonly CommandItemManager _commandItemManager;
        readonly UserSettings _userSettings;

        ReactiveObject _progressBarViewModel;
        public ReactiveObject ProgressBarViewModel
        {
            get => _progressBarViewModel;
            set => this.RaiseAndSetIfChanged(ref _progressBarViewModel, value);
        }

        string _syncingText;
        public string SyncingText
        {
            get => _syncingText; 
            set => this.RaiseAndSetIfChanged(ref _syncingText, value);
        }

        public CommandItem PauseCommand { get; private set; }

        public SyncingNotificationViewModel(CommandItemManager commandItemManager, ProgressBarViewModel progressBarViewModel, ISyncProgressService fileProgressService, UserSettings userSettings) : base(fileProgressService)
        {
            _commandItemManager = commandItemManager;
            _userSettings = userSettings;
            // Typed as ReactiveObject, so the view binds to the child without depending on its
            // type. It is assigned once here and not replaced anywhere else in this class.
            this.ProgressBarViewModel = progressBarViewModel;
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            this.Log().Debug("Activated SyncingNotificationViewModel");
            base.OnActivated(disposables);
            // Read once per activation: if IsInitialSync changes while the card is shown, the
            // header keeps the earlier text until the next activation.
            SyncingText = _userSettings.IsInitialSync ? Strings.ToolbarInitialSyncingHeader : Strings.ToolbarSyncingHeader;

            // Fetched by key on each activation; PauseCommand is null before the first one.
            PauseCommand = _commandItemManager.GetCommand("Pause");
        }

        protected override void OnDeactivated()
        {
            this.Log().Debug("Deactivated SyncingNotificationViewModel");
            base.OnDeactivated();
        }
    }
}
