/*
 * Base for toolbar cards that offer an app update. The constructor only stores its collaborators.
 * Activation reads the release-notes flag from the update states manager and builds the Update
 * command, which calls the virtual OnUpdate hook. It also builds the release-notes command, which
 * opens the release notes window and records a metric naming the screen it came from. Subclasses
 * supply the real update action by overriding OnUpdate.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Welletec.Cloud.SharedModel.Services;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public abstract class BaseUpdateNotificationViewModel : BaseNotificationViewModel
	{
		protected readonly UpdateInstaller _updateInstaller;
		protected readonly UpdateAvailableViewModel _updateAvailableViewModel;
		protected readonly IWindowViewManager _vmWindowManager;
		protected readonly UpdateStatesManager _updateStatesManager;
		protected readonly UpdateMetrics _updateMetrics;

		protected bool _isReleaseNotesEnabled;
		public bool IsReleaseNotesEnabled
		{
			get => _isReleaseNotesEnabled;
			set => this.RaiseAndSetIfChanged(ref _isReleaseNotesEnabled, value);
		}

		public ReactiveCommand<string, Unit> ShowReleaseNotesCommand { get; private set; }
		public CommandItem UpdateCommand { get; private set; }

		protected BaseUpdateNotificationViewModel(UpdateInstaller updateInstaller,
			UpdateAvailableViewModel updateAvailableViewModel,
			IWindowViewManager vmWindowManager,
			UpdateStatesManager updateStatesManager,
			UpdateMetrics updateMetrics)
		{
			_updateInstaller = updateInstaller;
			_vmWindowManager = vmWindowManager;
			_updateStatesManager = updateStatesManager;
			_updateAvailableViewModel = updateAvailableViewModel;
			_updateMetrics = updateMetrics;
		}

		protected override void OnActivated(CompositeDisposable disposables)
		{
			this.Log().Debug("OnActivated BaseUpdateNotificationViewModel");
			base.OnActivated(disposables);
			IsReleaseNotesEnabled = _updateStatesManager.GetReleaseNotesStatus();
			// Both commands are created on each activation rather than in the constructor, so they
			// are null until the first activation.
			UpdateCommand = new CommandItem("Update", "Update", () => OnUpdate());
			ShowReleaseNotesCommand = ReactiveCommand.Create<string>(ShowReleaseNotes);
			// The injected update-available view model is disposed together with this activation's
			// disposables.
			disposables.Add(_updateAvailableViewModel);
		}

		private void ShowReleaseNotes(string releaseNotesScreen)
		{
			_vmWindowManager.DisplayRootViewFor<ReleaseNotesViewModel>();
			_updateMetrics.PublishReleaseNotes(releaseNotesScreen);
		}

		/// <summary>
		/// Does nothing by default, so the Update button has no effect unless a subclass overrides
		/// this.
		/// </summary>
		protected virtual void OnUpdate() { }

	}
}
