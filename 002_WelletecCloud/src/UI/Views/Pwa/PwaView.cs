using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Welletec.Cloud.UI.ViewModels.Pwa;
using Welletec.Cloud.UI.ViewModels;
using System.Text.Json;
using ReactiveUI;
using Splat;
using Welletec.Cloud.Abstractions;
using Newtonsoft.Json;
using Welletec.Cloud.UI.Common;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Windows.ApplicationModel.Core;
using Welletec.CrossCutting;

namespace Welletec.Cloud.UI.Views.Pwa
{
    public partial class PwaView: Window, IEnableLogger, IEnableMetricsEventManager
    {
        /// <summary>
        /// Set from DataContext in Loaded; handlers that run before Loaded would see it as null.
        /// </summary>
        private PwaViewModel _vm;
        private WebView2 _browser;

        public PwaView()
        {
            InitializeComponent();
        }

        private void PwaView_Loaded(object sender, RoutedEventArgs e)
        {
            _vm = (PwaViewModel)DataContext;

            this.CreateStartEventInfo(MetricsEvent.PWAWindow, (MetricsEventProperties.PWA_URL, _vm.DashboardUrl));
        }

        /// <summary>
        /// The payload is JSON-encoded again so it reaches window.notifyPWA as a single JavaScript
        /// string literal. Quotes or line breaks in it therefore cannot end the call. The returned
        /// task is not awaited, so script failures are not seen here.
        /// </summary>
        protected void SendMessage(string jsonPayload)
        {
            _browser.CoreWebView2.ExecuteScriptAsync("window.notifyPWA(" + JsonConvert.SerializeObject(jsonPayload) + ");" + "console.log(`called from native`);").ConfigureAwait(false);
        }

        private async void PWAWebView_Initialized(object sender, EventArgs e)
        {
            try
            {
                _browser = (WebView2)sender;
                // The user data folder is kept per user, because it sits under
                // LocalApplicationData.
                string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaltaDex\\PWA");
                Directory.CreateDirectory(appDataFolder);
                // Passing a null browser folder makes CreateAsync use the installed WebView2
                // runtime. BrowserProcessExited is hooked on the environment so that exits after
                // the control is gone are still logged.
                CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, appDataFolder);
                environment.BrowserProcessExited += WebView2Environment_BrowserProcessExited;
                await _browser.EnsureCoreWebView2Async(environment);

                // Load the url only after the webview is set up.
                _browser.Source = new Uri(_vm.DashboardUrl);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception while initializing the PWA window.");
            }
        }
        private async void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            try
            {
                if (e.IsSuccess)
                {
                    // The "*" filter routes every request through WebResourceRequested. That
                    // handler is empty, so requests pass through unchanged.
                    _browser.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                    _browser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

                    _browser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;

                    _browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                    _browser.CoreWebView2.Settings.IsStatusBarEnabled = false;
                    // Turning off the browser accelerator keys keeps reload, find, print and
                    // developer-tool shortcuts away from the page.
                    _browser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;

                    _browser.WebMessageReceived += Browser_WebMessageReceived;

                    // To initiate req from Native to PWA without having it register in the PWA first 
                    string script = "(function () { " +
                                    "console.log('> WebView_NavigationCompleted triggered');" + 
                                    "window.notifyProvider = function (data) { " +
                                    "console.log(`> .net handler added.`);" +
                                    "window.chrome.webview.postMessage(data);}" +
                                    "})();";

                    // The script runs in every new document before the page's own scripts. That
                    // way window.notifyProvider exists before the dashboard calls it.
                    await _browser.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(script);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception while initializing PWA window.");
            }
        }

        /// <summary>
        /// Any failed WebView2 process, not only the browser process, leads to disposal of the
        /// control. After that _browser is null and SendMessage will throw.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            try
            {
                CoreWebView2ProcessFailedKind processFailedKind = e.ProcessFailedKind;
                CoreWebView2ProcessFailedReason reason = e.Reason;
                int exitCode = e.ExitCode;
                string processDescription = e.ProcessDescription;

                // Check if the process that failed is the browser process
                bool isBrowserProcess = processFailedKind == CoreWebView2ProcessFailedKind.BrowserProcessExited;

                // Create the debug message
                string debugMessage = $"WebView2 Process Failed:" +
                                       $" Process Kind: {processFailedKind} Exit Code: {exitCode} Description: {processDescription}" +
                                       (isBrowserProcess ? " Browser process failed." : "");
                
                this.Log().Info($"Exception in while processing WebMessage in PWA window.{reason} {debugMessage}");

                // Dispose WebView2 control when there is a process failure
                if (_browser != null)
                {
                    // ProcessFailed may not arrive on the UI thread. Disposal is marshalled
                    // because the control belongs to the dispatcher.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        DisposeWebView(_browser);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception in while processing WebMessage in PWA window.");
            }
        }

        private void WebView2Environment_BrowserProcessExited(object sender, CoreWebView2BrowserProcessExitedEventArgs e)
        {
            var ex = new Exception($"Process failed. Kind: {e.BrowserProcessExitKind}");
            this.Log().Info(ex, "Error while initializing the PWA Window");
        }

        /// <summary>
        /// The check uses the document URL at the moment the message arrives. A message from a page
        /// outside the trusted domains is dropped before it is deserialized.
        /// </summary>
        private async void Browser_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs ea)
        {
            try
            {
                Uri sourceUrl = new Uri((sender as WebView2).CoreWebView2.Source, UriKind.Absolute);
                if (!_vm.ValidateDomain(sourceUrl))
                {
                    var ex = new Exception($"Ignoring PWA message from an untrusted URL.");
                    this.Log().Error($"ValidateDomain in Browser_WebMessageReceived failed: Ignoring PWA message from an untrusted URL: " + sourceUrl.AbsoluteUri);
                    return;
                }

                // Deserialization errors go to the catch below. A literal "null" message yields a
                // null request, which is passed on as it is.
                var req = JsonConvert.DeserializeObject<PwaRequest>(ea.WebMessageAsJson);

                await _vm.HandleJsMessage(req);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception in while processing WebMessage in PWA window.");
            }
        }

        /// <summary>
        /// Each top-level navigation is checked, including redirects and the first load. new Uri
        /// throws for a relative or invalid string, and this handler has no catch.
        /// </summary>
        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            Uri url = new Uri(e.Uri, UriKind.Absolute);
           
            if (!_vm.ValidateDomain(url))
            {
                var ex = new Exception($"Cancelling navigation to an untrusted URL.");
                this.Log().Error(ex, $"ValidateDomain in WebView_NavigationStarting failed: Cancelling navigation to an untrusted URL from PWA: " + url.AbsoluteUri);
                e.Cancel = true;
            }
        }

       
        /// <summary>
        /// The send callback is registered again after every completed navigation, but only while
        /// the current page is trusted.
        /// </summary>
        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // Verify source domain from which we received this message
                WebView2 webview = sender as WebView2;
                if (webview == null || webview.Source == null)
                {
                    var ex = new Exception("Failed to detect PWA window or its source.");
                    this.Log().Error(ex, "WebView_NavigationCompleted: Failed to detect PWA window or its source, aborting message registration.");
                    return;
                }

                if (!_vm.ValidateDomain(webview.Source))
                {
                    var ex = new Exception("Aborting PWA message registration from an untrusted URL.");
                    this.Log().Error(ex, $"ValidateDomain in WebView_NavigationCompleted failed: Aborting PWA message registration from an untrusted URL: " + webview.Source.AbsoluteUri);
                    return;
                }

                // Register VM callback for sending data to the PWA 
                _vm.RegisterSendJsMessage(SendMessage);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Failed to open PWA window or its source.");
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
        }

        private async void Window_Closed(object sender, EventArgs e)
        {
            var ev = this.GetStartEventInfo(MetricsEvent.PWAWindow);
            ev?.End();
        }

        private void Browser_KeyDown(object sender, KeyEventArgs e)
        {
            if (_browser == null)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// The method works on the _browser field rather than its argument. Running it a second
        /// time does nothing, because _browser is cleared in finally.
        /// </summary>
        private void DisposeWebView(WebView2 browser)
        {
            if (_browser == null)
            {
                return;
            }

            try
            {
                // Remove view event handlers
                _browser.NavigationStarting -= WebView_NavigationStarting;
                _browser.CoreWebView2InitializationCompleted -= WebView_CoreWebView2InitializationCompleted;
                _browser.NavigationCompleted -= WebView_NavigationCompleted;
                if (_browser.CoreWebView2 != null)
                {
                    _browser.CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                }
                _browser.KeyDown -= Browser_KeyDown;   // 6868, ignore key events in the pwa window
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to unsubscribe from WebView2 control events during disposal");
            }
            
            try
            {
                // dispose the webview2
                _browser.Dispose();
            }
            catch (COMException comEx)
            {
                // WebView2 may already be disposed - this is expected in some cases
                this.Log().Error($"COMException during WebView2 disposal (HRESULT: {comEx.HResult:X}): {comEx.Message}", comEx);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to dispose WebView2");
            }
            finally
            {
                _browser = null;
            }
        }

        /// <summary>
        /// While the WebView install dialog is shown, the window closes with no muting and no
        /// disposal.
        /// </summary>
        private async void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_vm != null && _vm.ShowWebViewInstallDialog)
            {
                return;
            }

            // Mute any videos or audios that may be playing in the PWA
            try
            {
                // Run js code to mute the media elements
                string script = @"
                var videos = document.querySelectorAll('video'),
                audios = document.querySelectorAll('audio');
                [].forEach.call(videos, function(video) { video.muted = true; });
                [].forEach.call(audios, function(audio) { audio.muted = true; }); ";

                // Media is muted first because disposal goes on after the await. Audio could keep
                // playing until the browser process is torn down.
                if (_browser != null && _browser.CoreWebView2 != null)
                {
                    await _browser.CoreWebView2.ExecuteScriptAsync(script);

                    // Dispose WebView2 control before closing the PWA window
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DisposeWebView(_browser);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Exception occurred while closing PWA window");
            }
        }
    }
}
