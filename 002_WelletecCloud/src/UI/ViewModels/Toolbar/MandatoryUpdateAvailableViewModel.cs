/*
 * Card for a mandatory update. Constructing it closes the PWA popover and the master, settings and
 * backtrack windows, then pauses the app status. Its Update action publishes a "mandatory" event
 * and then starts the installer with a progress bar.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Update;
using Welletec.Cloud.UI.ViewModels.SysTray.Update;
using Splat;
using Welletec.Cloud.UI.ViewModels.Pwa;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
	public class MandatoryUpdateAvailableViewModel : BaseUpdateNotificationViewModel
	{
		private readonly AppDataContext _context;

		public MandatoryUpdateAvailableViewModel(
				UpdateInstaller updateInstaller,
				UpdateAvailableViewModel updateAvailableViewModel,
				IWindowViewManager vmWindowManager,
				UpdateStatesManager updateStatesManager,
				UpdateMetrics updateMetrics,
				AppDataContext context)
			: base(updateInstaller, updateAvailableViewModel, vmWindowManager, updateStatesManager, updateMetrics)
		{
			_context = context;
			vmWindowManager.ClosePopover<PwaViewModel>();
			vmWindowManager.TryCloseConductor<MasterViewModel>();
			vmWindowManager.TryCloseConductor<SettingsViewModel>();
			// Only a Running backtrack is moved to Leaving before its window is closed; other
			// modes are left unchanged.
			if (_context.AppStatus.BacktrackMode == BacktrackMode.Running)
			{
				_context.AppStatus.BacktrackMode = BacktrackMode.Leaving;
			}
			vmWindowManager.TryCloseConductor<BacktrackViewModel>();
			// The pause task is not awaited, so the constructor can return before pausing
			// finishes.
			_context.AppStatus.Pause(true).ConfigureAwait(false);
        }

		protected override void OnUpdate()
		{
			_updateAvailableViewModel.PublishToKibana("mandatory", true);
			_updateInstaller.UpdateWithProgressBar("mandatory", true);
		}
	}
}
