/*
 * Toolbar notification for a failed download-all. It adds a Try again command on top of the base
 * View files and dismiss behaviour.
 */
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class DownloadFailedViewModel : BaseDownloadAllNotification
    {
        private readonly Models.IWindowViewManager _windowViewManager;

        public CommandItem RetryCommand { get; private set; }

        public DownloadFailedViewModel(
             SharedModel.ToolbarManager toolbarManager,
             Models.IWindowViewManager windowViewManager,
             Models.AppDataContext appDataContext,
             Abstractions.IPlatform platform) : base(toolbarManager, appDataContext, platform)
        {
            _windowViewManager = windowViewManager;
            // Built in the constructor rather than on activation, so it exists before the view
            // activates.
            RetryCommand = new CommandItem(Localization.Strings.ToolbarTryAgainText, Localization.Strings.ToolbarTryAgainText, OnFailedRetry);
        }

        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
        }

        private void OnFailedRetry()
        {
            // Marks the download for retry, removes this notification and closes the toolbar, all
            // before Settings is opened on the My Devices page.
            ResetDownloadStaus();

            _windowViewManager.DisplayConductorViewFor<SettingsViewModel, MyDevicesViewModel>();
        }
    }
}
