/*
 * Hosts a web dashboard (the PWA) in the desktop client and acts as its message bridge. The
 * hosting view registers a reply callback with RegisterSendJsMessage, passes each incoming request
 * to HandleJsMessage, and receives JSON replies through SendJsMessage. A request can be answered
 * with session credentials, a refreshed token, or a redirect resolved against the service and
 * location hosts, or it can start a file download. On activation, an install prompt is shown when
 * the platform reports no WebView version, and OnDeactivate reports the outcome of that prompt as
 * a metric. ValidateDomain checks a URI against the dashboard's scheme and host.
 */
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Models;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Welletec.Cloud.UI.ViewModels.Pwa
{
    public class PwaViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager
    {
        private readonly AppDataContext _appContext;
        private bool _showError;
        private bool _showWebViewInstallDialog;
        private IPlatform? _platform;
        /// <summary>
        /// Set only by the install command, before the view closes, so that OnDeactivate can tell
        /// an accepted prompt from a dismissed one.
        /// </summary>
        private bool _isUserClickedOnWebViewInstall;
        public ReactiveCommand<Unit, Unit> WebviewInstallCommand { get; }
        public ReactiveCommand<Unit, Unit> WebviewInstallDialogCloseCommand { get; }
        public AppDataContext AppContext => _appContext;
        public string DashboardUrl { get; private set; }
        /// <summary>
        /// Null until RegisterSendJsMessage runs, and null again after UnregisterSendJsMessage;
        /// SendJsMessage calls it directly, so replies depend on a prior registration.
        /// </summary>
        protected Action<string>? SendJsMessageHandler { get; private set; }

        protected IRedirectionResolver? RedirectionResolver { get; private set; }
        protected IFileDownloader FileDownloader { get; }
        /// <summary>
        /// URL of the most recent redirect request. After its await, ResolveRedirect compares its
        /// own URL with this value to decide whether its reply is still wanted.
        /// </summary>
        protected string? LatestRedirectionUrl { get; set; }

        public PwaViewModel(AppDataContext appContext, IRedirectionResolver redirectionResolver, IFileDownloader fileDownloader, PwaFeature pwaFeature, IPlatform platform)
        {
            _appContext = appContext;
            RedirectionResolver = redirectionResolver;
            FileDownloader = fileDownloader;
            // The dashboard URL is the reference that ValidateDomain compares scheme and host
            // against.
            DashboardUrl = pwaFeature.PwaUrl;

            //Metrics Event: PWA launched
            this.GetStartEventInfo(MetricsEvent.PWALaunch)
                .End();

            WebviewInstallCommand = ReactiveCommand.Create(WebviewInstallIml);
            WebviewInstallDialogCloseCommand = ReactiveCommand.Create(WebviewInstallDialogCloseCommandIml);

            _platform = platform;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Shows the prompt when the platform returns a null or empty WebView version; any
            // non-empty version hides it.
            ShowWebViewInstallDialog = string.IsNullOrEmpty(_platform!.GetWebViewBrowserVersion());
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // The prompt metric is sent only if the prompt was visible when the view deactivated:
            // success if the install button was used, failure otherwise, with reason "pwa" in both
            // cases.
            if (ShowWebViewInstallDialog)
            {
                if (_isUserClickedOnWebViewInstall)
                {
                    //Metrics Event: User has clicked the first button on the system alert message to download a new webview2
                    this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt,
                    (MetricsEventProperties.REASON, "pwa"));
                }
                else
                {
                    //Metrics Event: User chose to close the system alert message
                    this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt, MetricsEventOperationResult.Failure,
                        (MetricsEventProperties.REASON, "pwa"));
                }
            }
        }

        public bool ShowError
        {
            get { return _showError; }
            set { this.RaiseAndSetIfChanged(ref _showError, value); }
        }

        public bool ShowWebViewInstallDialog
        {
            get => _showWebViewInstallDialog;
            set => this.RaiseAndSetIfChanged(ref _showWebViewInstallDialog, value);
        }

        internal void ShowErrorView()
        {
            ShowError = true;
        }

        /// <summary>
        /// Re-authenticates with the stored refresh token and then pushes the new credentials as a
        /// RefreshToken response. If re-authentication throws, the error is logged and nothing is
        /// sent to the PWA.
        /// </summary>
        protected async Task RefreshToken()
        {
            var cts = new CancellationTokenSource();
            try
            {
                await AppContext.AuthenticatedSession.ReAuthenticate(AppContext.AuthenticationDetails.RefreshToken!, cts.Token);
                SendToken(PwaResponseType.Authentication_RefreshToken);
                var refreshException = new Exception("RefreshToken");
                // Written at info level with the IncludeFromCloudErrorMetricsEvent prefix, and
                // only after SendToken has returned.
                this.Log().Info(refreshException, Constants.IncludeFromCloudErrorMetricsEvent + "Refresh token been sent to PWA");
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to renew the token for PWA");
            }
        }

        private void WebviewInstallIml()
        {
            _platform!.OpenWebPage(Constants.CLOUD_DOWNLOAD_URL);
            // The flag is set before the close step, so any later OnDeactivate reports the prompt
            // as accepted rather than dismissed.
            _isUserClickedOnWebViewInstall = true;
            WebviewInstallDialogCloseCommandIml();
        }
        private void WebviewInstallDialogCloseCommandIml()
        {
            // TryCloseAsync is not awaited, so the toolbar close below runs right after the close
            // has started.
            TryCloseAsync();
            Locator.Current.GetService<ToolbarManager>()!.CloseToolbar();
        }

        public void RegisterSendJsMessage(Action<string> sendJsMessage)
        {
            SendJsMessageHandler = sendJsMessage;
        }

        /// <summary>
        /// Dispatches on the request type, and types without a case are ignored. Redirect and
        /// download requests need a UrlPwaRequestBody with a non-empty Url; otherwise only an error
        /// is logged and the PWA gets no reply. Downloads never send a reply.
        /// </summary>
        public async Task HandleJsMessage(PwaRequest webMessageModel)
        {
            switch (webMessageModel.Type)
            {
                case PwaRequestType.Authentication_GetCredentials:

                    SendToken(PwaResponseType.Authentication_Credentials);
                    await Task.CompletedTask;
                    break;

                case PwaRequestType.Authentication_RefreshToken:

                    await RefreshToken();
                    break;

                case PwaRequestType.Redirection_ResolveRedirect:

                    if (webMessageModel.Body is UrlPwaRequestBody messageModel && !string.IsNullOrEmpty(messageModel.Url))
                    {
                        var url = messageModel.Url;
                        await ResolveRedirect(url);
                    }
                    else
                    {
                        this.Log().Error("Failed to ResolveRedirect PWA.");
                    }
                    break;
                case PwaRequestType.File_Download:

                    if (webMessageModel.Body is UrlPwaRequestBody downloadMessageModel && !string.IsNullOrEmpty(downloadMessageModel.Url))
                    {
                        var url = downloadMessageModel.Url;
                        await DownloadFile(url);
                    }
                    else
                    {
                        this.Log().Error("Failed to DownloadFile PWA.");
                    }
                    break;
            }
        }

        public void SendJsMessage<T>(PwaResponse<T> message)
        {
            // Serializes the whole response, including its Type and generic Body, with Json.NET
            // before handing the string to the registered callback.
            var messageJson = JsonConvert.SerializeObject(message);
            SendJsMessageHandler!(messageJson);
        }

        public void UnregisterSendJsMessage()
        {
            SendJsMessageHandler = null;
        }

        /// <summary>
        /// Builds credentials from the current session, the stored authentication details and the
        /// client's default request headers. Any exception while building or sending them is logged
        /// and the view is asked to close.
        /// </summary>
        public void SendToken(PwaResponseType messageType)
        {
            try
            {
                var authenticatedSession = AppContext.AuthenticatedSession;
                var authDetails = AppContext.AuthenticationDetails;
                var headers = AppContext.ClientInfo.DefaultRequestHeaders;
                var locationUri = new Uri(AppContext.AuthenticationDetails.LocationUri);
                // Keeps only the scheme and host of LocationUri, so any port, path or query on it
                // is dropped from Host.
                var protocol_domain = $"{locationUri.Scheme}://{locationUri.Host}";

                SendJsMessage(new PwaResponse<PwaAuthentication>()
                {
                    Type = messageType,
                    Body = new PwaAuthentication()
                    {
                        Host = protocol_domain,
                        AccessToken = authenticatedSession.AuthenticationToken!,
                        Lcid = authenticatedSession.UserIdentifier,
                        NabToken = authDetails.NabToken!,
                        UserId = authDetails.DalradexUserId!,
                        UserIdType = authDetails.DalradexUserType!,
                        Headers = new PwaAuthentication.PwaAuthenticationHeaders()
                        {
                            ApplicationIdentifier = headers["X-Application-Identifier"],
                            ClientIdentifier = headers["X-Client-Identifier"],
                            ClientPlatform = headers["X-Client-Platform"]
                        }
                    }
                });
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to authenticate PWA.");
                TryCloseAsync();
            }
        }

        /// <summary>
        /// Gives the downloader two candidate bases: the carrier service URL and the location URI,
        /// each resolved with the relative DvEndpointPrefix. Standard Uri resolution applies, so a
        /// base without a trailing slash loses its last path segment, and a prefix starting with
        /// "/" replaces the whole path. Failures are logged only.
        /// </summary>
        protected async Task DownloadFile(string fileUrl)
        {
            try
            {
                var hosts = new[]
                {
                    new Uri(new Uri(AppContext.NetworkConfig.Carriers.ServiceUrl), new Uri(AppContext.NetworkConfig.Config.DvEndpointPrefix, UriKind.Relative)),
                    new Uri(new Uri(AppContext.AuthenticationDetails.LocationUri), new Uri(AppContext.NetworkConfig.Config.DvEndpointPrefix, UriKind.Relative))
                }.ToList();

                await FileDownloader.DownloadFile(fileUrl, hosts);
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to download file from PWA.");
            }
        }

        protected async Task ResolveRedirect(string url)
        {
            async Task<string> resolve()
            {
                // Resolving "/" against each base keeps its scheme, host and port and drops its
                // path, so redirects are checked against host roots.
                var hosts = new[]
                {
                    AppContext.NetworkConfig.Carriers.ServiceUrl,
                    AppContext.AuthenticationDetails.LocationUri
                }.Select(x => new Uri(new Uri(x), new Uri("/", UriKind.Relative))).ToList();

                var resolvedUrl = await RedirectionResolver!.FollowRedirects(url, hosts, 5);
                return resolvedUrl;

            }

            // Recorded before any await, so a request arriving while this one is resolving
            // overwrites it.
            LatestRedirectionUrl = url;

            // Url starts equal to the original, so a missing resolver or a failed resolution still
            // replies with the unchanged URL.
            var body = new PwaRedirectResponse
            {
                OriginalUrl = url,
                Url = url
            };

            var response = new PwaResponse<PwaRedirectResponse>
            {
                Type = PwaResponseType.Redirection_ResolveRedirect,
                Body = body
            };

            if (RedirectionResolver is null)
            {
                SendJsMessage(response);
                return;
            }
            try
            {
                var resolvedUrl = await resolve();
                body.Url = resolvedUrl;
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to resolve redirects for PWA");
            }
            finally
            {
                // If a later call has meanwhile started for a different URL, this reply is
                // dropped. Two overlapping requests for the same URL both still reply.
                if (LatestRedirectionUrl == url) //this is to avoid responding back with the resolved url if the PWA navigated to a new URL
                {
                    SendJsMessage(response);
                }
            }
        }

        /// <summary>
        /// Returns true only for a non-null https URI whose scheme and host match DashboardUrl,
        /// ignoring case. Port, path and query may differ, so a URI that differs from the dashboard
        /// only in path or port is accepted.
        /// </summary>
        internal bool ValidateDomain(Uri? uri)
        {
            // Starts at -1, so the method returns false whenever the comparison below is never
            // reached or throws.
            int comparison = -1;
            if (uri == null)
            {
                var uriException = new Exception("Requested URI is empty.");
                this.Log().Error(uriException, "ValidateDomain: Cannot validate PWA domain. Requested URI is empty.");
                return false;
            }

            try
            {
                // Uri normalises Scheme to lower case, so an "HTTPS" input still passes this
                // ordinal check.
                if (!uri!.Scheme.Equals("https")) // allows https only
                {
                    var uriException = new Exception("Attempted to load an unsecure PWA website.");
                    this.Log().Error(uriException, "ValidateDomain: Attempted to load an unsecure PWA website: " + uri.AbsoluteUri);
                    return false;
                }

                // An unparsable DashboardUrl throws here; the catch logs it and the result stays
                // false.
                comparison = Uri.Compare(
                           new Uri(DashboardUrl),
                           uri,
                           UriComponents.Scheme | UriComponents.Host, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase);

                // A mismatch is only logged here; the false result comes from the final return.
                if (comparison != 0)// Compare Url scheme & host only and ignore path, port and queryString
                {
                    var uriException = new Exception("Attempted to load an unverified PWA website.");
                    this.Log().Error(uriException, "ValidateDomain: Attempted to load an unverified PWA website: " + uri.AbsoluteUri);
                }
            }
            catch (Exception e)
            {
                this.Log().Error(e, "Failed to validate PWA URI.");
            }
            return comparison == 0;
        }
    }
}
