/*
 * Hosts the sign-in page in an embedded WebView2 browser and turns the XML the server returns into
 * a completed or failed sign-in on the view model. Initialized creates the browser environment and
 * loads the view model's SSO URL, while Loaded picks up the view model from DataContext, so both
 * call HandleInitializationErrors and whichever runs last reports a failure. Once the core is
 * ready, every outgoing request gets the client's default headers. Each finished navigation to an
 * auth or QR response URL has its page text read back, cut to the XML and parsed by
 * ParseResponseHelper, which either completes authentication or sets an error. The browser is
 * disposed and nulled when its process fails or the control unloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Welletec.Cloud.Net;
using Welletec.Cloud.UI.ViewModels;
using Splat;

namespace Welletec.Cloud.UI.Views
{
    public partial class SsoWebView : UserControl, IEnableLogger
    {
        /// <summary>
        /// Taken from DataContext in SsoWebView_OnLoaded, so it is null until Loaded has run.
        /// </summary>
        private SsoWebViewModel vm;
        private ParseResponseHelper _parseResponseHelper;
        /// <summary>
        /// Read once in the constructor; CoreWebView2_WebResourceRequested stamps these onto every
        /// request.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _headers;
        private Microsoft.Web.WebView2.Wpf.WebView2 _browser;

        /// <summary>
        /// Prepended to the text cut from the page, so XDocument.Parse receives a full document
        /// with a declaration.
        /// </summary>
        private const string xmlProlog = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        /// <summary>
        /// Adds a style hiding .loader elements, and only once per page because the style element's
        /// id is checked before it is created.
        /// </summary>
        private static readonly string HideSpinnerScript = @"(function(doc, id){
                                                    if(doc.getElementById(id) == null) {
                                                        var css = doc.createElement('style');
                                                        css.id = id;
                                                        css.type = 'text/css';    
                                                        css.appendChild(doc.createTextNode('.loader { display:none !important; }'));
                                                        (doc.head || doc.getElementsByTagName('head')[0]).appendChild(css);    
                                                    }})(document, 'welletec-antiloader');";
        /// <summary>
        /// Stays null until SsoWebview_Initialized finishes; HandleInitializationErrors does
        /// nothing while it is null.
        /// </summary>
        protected WebView2InitializationResult InitializationResult { get; set; }

        public SsoWebView()
        {
            InitializeComponent();

            ClientInfo clientInfo = ClientInfo.Instance;
            _headers = clientInfo.DefaultWebRequestHeaders;
        }

        /// <summary>
        /// Runs on success and also on HTTP 400 to 599, because error pages can still carry an XML
        /// response body.
        /// </summary>
        private async void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            vm.IsLoading = false;
            string authResponseURL = _browser.CoreWebView2.Source;
            
            if (e.IsSuccess || (e.HttpStatusCode >= 400 && e.HttpStatusCode < 600))
            {
                // Reads the rendered text of the page's root element, which is where the browser
                // shows the raw XML.
                string s = "window.document.children[0].innerText";
                // ExecuteScriptAsync returns its result JSON-encoded, so it is decoded to a plain
                // string; a JSON null result yields null.
                String res = JsonConvert.DeserializeObject<string>(await _browser.CoreWebView2.ExecuteScriptAsync(s));

                // No XML in result, skip
                if (res == null)
                {
                    return;
                }

                // Everything before the first '<' is dropped, so "text <user .../>" becomes the
                // prolog followed by "<user .../>".
                int iX = res.IndexOf("<", 0, StringComparison.OrdinalIgnoreCase);
                if (iX < 0)
                {
                    return;
                }

                var qr = vm.IsQrResponseUrl(authResponseURL);
                // Only auth and QR response URLs are parsed; pages that merely contain markup are
                // left alone.
                if (vm.IsAuthResponseUrl(authResponseURL) || qr)
                {
                    _parseResponseHelper = new ParseResponseHelper(vm);
                    _parseResponseHelper.ParseResponse(string.Concat(xmlProlog, res.Substring(iX)));
                    if (qr)
                    {
                        // Only for the QR path, before the metrics are published.
                        vm.GetMetricsForAutoLogin();
                    }
                    vm.PublishLoginMetrics(authResponseURL);
                }
            }
            else if (vm.IsQrFailureResponseUrl(authResponseURL))
            {
                // Retry if QR fails.
                await vm.RetryLogin().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The "*" filter over all resource contexts routes every request through
        /// CoreWebView2_WebResourceRequested so the headers reach subresources too.
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                _browser.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                _browser.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
                _browser.CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
                _browser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                _browser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            }
        }

        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            // The failure reason, kind and description are folded into one exception so a single
            // log entry carries them.
            Exception exception = new Exception($"Process failed. Reason: {e.Reason}, Kind: {e.ProcessFailedKind}, Description: {e.ProcessDescription}");
            this.Log().Error(exception, "Error while initializing the login Window");
           
            if (_browser != null)
            {
                // Invoke runs the disposal synchronously on the UI thread; nulling the field
                // afterwards makes the null-conditional calls in NavigateToBaseUrl skip the dead
                // browser.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        _browser.Dispose();
                    }
                    catch (Exception ex)
                    {
                        this.Log().Error(ex, "disposing the browser");
                    }
                    finally
                    {
                        _browser = null;
                    }
                }, DispatcherPriority.Normal);
            }
        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Set required http custom headers. HttpRequestMessage doesn't not allow overriding 
            // default user-agent header and CoreWebView2Environment doesn't have default headers options.
            foreach (var defHeader in _headers)
            {
                // SetHeader replaces any header of the same name the browser would have sent.
                e.Request.Headers.SetHeader(defHeader.Key, defHeader.Value);
            }
        }

        /// <summary>
        /// Auth response pages are hidden behind the view model's spinner until parsing ends; any
        /// other page brings the browser back and injects the loader-hiding style.
        /// </summary>
        private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Show loader spinner
            vm.IsLoading = true;

            // During navigate to SSO redirect URI, hide browser view to avoid glimpse of raw XML while parsing the response.
            if (vm.IsAuthResponseUrl(e.Uri))
            {
                _browser.Visibility = Visibility.Collapsed;
                vm.ShowSpinner(true);
                // Returns early, so the style script is not injected into the hidden response
                // page.
                return;
            }
            else if (_browser.Visibility == Visibility.Collapsed)
            {
                _browser.Visibility = Visibility.Visible;
                vm.ShowSpinner(false);
            }

            // Inject CSS building to turn off loader spinner animation. This is for all navigations within AJAX app.
            _browser.CoreWebView2.ExecuteScriptAsync(HideSpinnerScript);
        }

        private void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
        }

        private void SsoWebView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast yields null when there is no DataContext, which the checks below allow for.
            vm = (SsoWebViewModel)DataContext;
            // Called here as well as in SsoWebview_Initialized, because either may finish first
            // and the error needs both vm and InitializationResult.
            HandleInitializationErrors();

            // Let the view-model handle base SSO Url navigation logic, just render GUI
            if (vm != null)
            {
                vm.NavigationRequested += NavigateToBaseUrl;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Browser may be kept alive by unhandled exception in WebView2 process and resulting the crash dialog not to close or crash dialog will linger even after after app close. Dispose explicitly
            try
            {
                // Nothing is unsubscribed or disposed if the core browser never got created or was
                // already released by CoreWebView2_ProcessFailed.
                if (_browser != null && _browser.CoreWebView2 != null)
                {
                    if (vm != null)
                    {
                        vm.NavigationRequested -= NavigateToBaseUrl;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            _browser.Dispose();
                        }
                        catch (Exception ex)
                        {
                            this.Log().Error(ex, "disposing the browser");
                        }
                        finally
                        {
                            _browser = null;
                        }
                    }, DispatcherPriority.Normal);
                }
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, $"Error on unload.");
            }
        }

        private async void SsoWebview_Initialized(object sender, EventArgs e)
        {
            WebView2InitializationResult result = new WebView2InitializationResult();
            try
            {
                // The event's sender is the WebView2 element itself, kept for every later handler.
                _browser = (Microsoft.Web.WebView2.Wpf.WebView2)sender;
                // The user data folder sits under LocalApplicationData, so each user keeps their
                // own, and is created first, because environment creation needs the path.
                var webBrowserSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"JaltaDex\Login");

                Directory.CreateDirectory(webBrowserSettingsPath);
                // A null browser folder lets WebView2 pick the installed runtime; only the user
                // data folder is supplied.
                var env = await CoreWebView2Environment.CreateAsync(null, webBrowserSettingsPath);
                await _browser.EnsureCoreWebView2Async(env);

                if (vm?.SsoUrl != null)
                {
                    // Setting Source starts the first navigation, which fires
                    // WebView_NavigationStarting.
                    _browser.Source = new Uri(vm?.SsoUrl);
                    result.IsSuccessful = true;
                }
                else
                {
                    result.IsSuccessful = false;
                    result.Exception = new Exception("Sso url is null or empty. Network config not loaded properly.");
                }
            }
            catch (COMException excp)
            {
                result.IsSuccessful = false;
                result.Exception = excp;
            }
            finally
            {
                // Stored in the finally block so a caught COM failure still leaves a result for
                // HandleInitializationErrors.
                InitializationResult = result;
            }

            HandleInitializationErrors();
        }


        /// <summary>
        /// Forwards to the view model only when initialization failed and an exception was
        /// recorded; a missing vm or result means the other caller will report it later.
        /// </summary>
        protected void HandleInitializationErrors()
        {
            if (vm == null)
            {
                return;
            }

            if (InitializationResult == null)
            {
                return;
            }

            if (InitializationResult.IsSuccessful || InitializationResult.Exception == null)
            {
                return;
            }
            try
            {
                vm.HandleUnrecoverableError(InitializationResult.Exception);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to handle WebView2 initialization errors.");
            }
        }

        /// <summary>
        /// Extracts user, status, token, auth and location values from a response document and
        /// reports success or an error to the view model.
        /// </summary>
        internal class ParseResponseHelper
        {
            private SsoWebViewModel vm;

            internal ParseResponseHelper(SsoWebViewModel viewModel)
            {
                vm = viewModel;
            }

            internal void ParseResponse(string str)
            {
                try
                {
                    XDocument doc = XDocument.Parse(str);
                    // The root's namespace is reused for every element lookup below; a root with
                    // no namespace gives an empty string, so plain names are matched.
                    string ns = doc?.Root?.Name?.NamespaceName ?? "";

                    (string UUID, string LoginId, string AccountType) = ParseUser(doc, ns);
                    (int statusCode, string statusMsg) = ParseStatus(doc, ns);
                    (string nabToken, string dvToken) = ParseTokens(doc, ns);
                    (string lcId, string refreshToken) = ParseAuth(doc, ns);
                    string multiDCLocation = ParseMultiDCLocation(doc, ns);

                    // A response counts as successful when both the user id and the login id are
                    // present, whatever the status says.
                    if (!string.IsNullOrEmpty(LoginId) &&
                        !string.IsNullOrEmpty(UUID))
                    {
                        vm.CompleteAuthentication(lcId, refreshToken, multiDCLocation, UUID, LoginId,
                            AccountType, nabToken, dvToken);
                        return;
                    }

                    bool showCloseButton = true;
                    // The raw response text is the fallback error message when neither status case
                    // below matches.
                    string errMsg = str;
                    // statusMsg cannot be null here, since ParseStatus substitutes "Unknown" for a
                    // missing message.
                    if (statusCode == 4000 || statusMsg.ToLower() == "success")
                    {
                        // Here the message depends on whether a dvtoken was present: absent gives
                        // the no-access text, present gives the generic text.
                        errMsg = string.IsNullOrEmpty(dvToken) ? Localization.Strings.SsoWebViewErrorNoDvAccess : Localization.Strings.SsoWebViewErrorGeneric;
                        showCloseButton = false;
                    }
                    else if (statusCode == 4546 || statusMsg.ToLower() == "media account is deactivated")
                    {
                        errMsg = Localization.Strings.SsoWebViewErrorNoMedia;
                        showCloseButton = false;
                    }
                    vm.SetError(-1, errMsg, showCloseButton);
                    vm.ResetAuthenticationDetails(statusCode);
                }
                catch (Exception e)
                {
                    // Malformed XML or any other failure above lands here with the exception
                    // message and a visible close button.
                    vm.SetError(-1, e.Message, true);
                    vm.ResetAuthenticationDetails();
                }
            }

            private static (string UUID, string LoginId, string AccountType) ParseUser(XDocument doc, string ns)
            {
                XElement user = doc.Root;
                string uuid = user?.Attribute("userid")?.Value;
                // The login id comes from the root's type attribute, not from a child element.
                string loginId = user?.Attribute("type")?.Value;
                string accountType = doc.Descendants(XName.Get("lob", ns)).FirstOrDefault()?.Value
                                     ?? ("MDN".Equals(loginId, StringComparison.OrdinalIgnoreCase) ? "wireless" : null);

                return (uuid, Sanitize(loginId), Sanitize(accountType));
            }

            private static (int StatusCode, string StatusMsg) ParseStatus(XDocument doc, string ns)
            {
                XElement status = doc?.Descendants(XName.Get("status", ns))?.FirstOrDefault();
                // A missing or non-numeric code element gives 0.
                int statusCode = int.TryParse(status?.Element(XName.Get("code", ns))?.Value, out int code) ? code : 0;
                string statusMsg = status?.Element(XName.Get("msg", ns))?.Value ?? "Unknown";
                return (statusCode, Sanitize(statusMsg));
            }

            private static (string NabToken, string DvToken) ParseTokens(XDocument doc, string ns)
            {
                string nabToken = doc.Descendants(XName.Get("nabtoken", ns)).FirstOrDefault()?.Value;
                string dvToken = doc.Descendants(XName.Get("dvtoken", ns)).FirstOrDefault()?.Value;
                return (Sanitize(nabToken), Sanitize(dvToken));
            }

            private static (string LcId, string RefreshToken) ParseAuth(XDocument doc, string ns)
            {
                string lcId = doc?.Descendants(XName.Get("lcid", ns))?.FirstOrDefault()?.Value;
                string refreshToken = doc?.Descendants(XName.Get("refreshtoken", ns))?.FirstOrDefault()?.Value;
                return (Sanitize(lcId), Sanitize(refreshToken));
            }

            private static string ParseMultiDCLocation(XDocument doc, string ns)
            {
                string multiDCLocation = doc?.Descendants(XName.Get("locationuri", ns))?.FirstOrDefault()?.Value;
                return Sanitize(multiDCLocation);
            }

            /// <summary>
            /// Strips CR and LF but keeps other whitespace, so "abc\r\n" becomes "abc"; null passes
            /// through as null.
            /// </summary>
            private static string Sanitize(string value)
            {
                return value?.Replace("\n", string.Empty)?.Replace("\r", string.Empty);
            }
        }

        /// <summary>
        /// Defaults to unsuccessful with no exception, a state HandleInitializationErrors ignores.
        /// </summary>
        protected class WebView2InitializationResult
        {
            public bool IsSuccessful { get; set; }
            public Exception Exception { get; set; }
        }

        /// <summary>
        /// Subscribed to the view model's NavigationRequested; does nothing when the browser has
        /// been disposed or its core is not ready yet.
        /// </summary>
        public void NavigateToBaseUrl()
        {
            try
            {
                _browser?.CoreWebView2?.Navigate(vm.SsoUrl);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to navigate to base url.");
            }
        }
    }
}
