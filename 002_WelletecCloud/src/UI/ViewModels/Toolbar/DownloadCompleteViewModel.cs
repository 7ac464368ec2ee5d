/*
 * Toolbar notification for a finished download-all. It adds a message that names the selected
 * download device, and View files and dismissing come from the base.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels.Toolbar
{
    public class DownloadCompleteViewModel : BaseDownloadAllNotification
    {
        private readonly AppDataContext _appDataContext;

        /// <summary>
        /// Formats the localized template with the device name, and is recomputed on every read.
        /// </summary>
        public string DownloadCompleteMessageText => string.Format(Strings.DownloadCompleteMessageText, SelectedDeviceName);
        /// <summary>
        /// Null when no download device is selected. string.Format then fills that slot in the
        /// message with an empty string.
        /// </summary>
        public string SelectedDeviceName => _appDataContext.SelectedDownloadDevice?.DeviceName;

        public DownloadCompleteViewModel(
            SharedModel.ToolbarManager toolbarManager,
            AppDataContext appDataContext,
            Abstractions.IPlatform platform) : base(toolbarManager, appDataContext, platform)
        {
            _appDataContext = appDataContext;
        }
        protected override void OnActivated(System.Reactive.Disposables.CompositeDisposable disposables)
        {
            base.OnActivated(disposables);
        }
    }
}
