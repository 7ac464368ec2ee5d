/*
 * Shows the release notes page in a web view and offers a dialog to install the web view runtime
 * when it is missing. The URL comes from the network config's carriers, with a Windows or Mac
 * entry chosen by platform. If that value is null, the URL falls back to the global JSON settings.
 * On activation, an empty browser version turns the install dialog on. On deactivation, while the
 * dialog is still flagged, a Webview2Prompt metric is sent: success if the user chose to install,
 * otherwise failure.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
    public class ReleaseNotesViewModel : ReactiveViewModel
    {
        private bool _showWebViewInstallDialog;
        private IPlatform _platform;


        /// <summary>
        /// Set only by the install action; OnDeactivate reads it to decide between a success and a
        /// failure metric.
        /// </summary>
        private bool _isUserClickedOnWebViewInstall;

        public ReactiveCommand<Unit, Unit> CloseReleaseNoteWindowCommand { get; }
        public ReactiveCommand<Unit, Unit> WebviewInstallCommand { get; }
        public ReactiveCommand<Unit, Unit> WebviewInstallDialogCloseCommand { get; }


        #region Bindings
        private string _releaseNotesURL;
        public string ReleaseNotesURL
        {
            get => _releaseNotesURL;
            set
            {
                if (value != _releaseNotesURL)
                {
                    this.RaiseAndSetIfChanged(ref _releaseNotesURL, value);
                }
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public bool ShowWebViewInstallDialog
        {
            get => _showWebViewInstallDialog;
            set => this.RaiseAndSetIfChanged(ref _showWebViewInstallDialog, value);
        }

        #endregion

        public ReleaseNotesViewModel(AppDataContext context, IPlatform platform)
        {

            CloseReleaseNoteWindowCommand = ReactiveCommand.Create(CloseReleaseNoteWindowCommandImpl);

            // Any missing link in the config chain yields null here, which triggers the JSON
            // settings fallback below.
            ReleaseNotesURL = PlatformHelper.IsRunningOnWindows() ? context.NetworkConfig?.Carriers?.WindowsReleaseNotesURL : context.NetworkConfig?.Carriers?.MacReleaseNotesURL;
            if (ReleaseNotesURL == null)
            {
                var JsonGlobalNCSettings = JsonSettingsManager.LoadSettings(typeof(JsonGlobalNCSettings)) as JsonGlobalNCSettings;
                ReleaseNotesURL = JsonGlobalNCSettings.ReleaseNotesURL;
            }

            WebviewInstallCommand = ReactiveCommand.Create(WebviewInstallIml);
            WebviewInstallDialogCloseCommand = ReactiveCommand.Create(WebviewInstallDialogCloseCommandIml);

            _platform = platform;
        }
        protected override void OnActivate()
        {
            base.OnActivate();

            // A null or empty web view version means no runtime was found, so the install prompt
            // is shown.
            ShowWebViewInstallDialog = string.IsNullOrEmpty(_platform.GetWebViewBrowserVersion());
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Metrics are sent only when the install prompt was shown during this activation.
            if (ShowWebViewInstallDialog)
            {
                if (_isUserClickedOnWebViewInstall)
                {
                    this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt, (MetricsEventProperties.REASON, "release-notes"));
                }
                else
                {
                    this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, "release-notes"));
                }
            }
        }

        private void WebviewInstallIml()
        {
            _platform.OpenWebPage(Constants.CLOUD_DOWNLOAD_URL);
            // The flag is set before the dialog closes, so deactivation records the prompt as
            // accepted.
            _isUserClickedOnWebViewInstall = true;
            WebviewInstallDialogCloseCommandIml();
        }

        private void WebviewInstallDialogCloseCommandIml()
        {
            this.TryCloseAsync();
            // Besides closing this window, the toolbar is closed through the Splat service
            // locator.
            Locator.Current.GetService<SharedModel.ToolbarManager>().CloseToolbar();
        }

        private void CloseReleaseNoteWindowCommandImpl()
        {
            // Closes only this window; the toolbar stays open.
            this.TryCloseAsync();
        }
    }
}
