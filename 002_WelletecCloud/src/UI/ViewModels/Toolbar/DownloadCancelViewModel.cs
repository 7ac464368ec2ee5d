/*
 * Toolbar notification for a cancelled download-all. It adds nothing to
 * BaseDownloadAllNotification, so View files and dismissing behave exactly as they do there.
 */
using System.Reactive.Disposables;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class DownloadCancelViewModel : BaseDownloadAllNotification
    {
        protected override void OnActivated(CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
        }

        public DownloadCancelViewModel(
            SharedModel.ToolbarManager toolbarManager,
            Models.AppDataContext appDataContext,
            Abstractions.IPlatform platform) : base(toolbarManager, appDataContext, platform)
        {
        }

        public override void OnNotification(Abstractions.SysTrayToastNotification notification)
        {
            base.OnNotification(notification);
        }
    }
}
