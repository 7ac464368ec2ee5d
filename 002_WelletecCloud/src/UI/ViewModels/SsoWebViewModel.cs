/*
 * View model behind the single sign-on web view. It picks a login URL from the carrier network
 * config, passes it to the view through SsoUrl, and turns the URLs reported back into stored
 * authentication details or an on-screen error. Every change to SsoUrl is parsed by ParseSsoUrl,
 * which leads either to CompleteAuthentication or to ResetAuthenticationDetails followed by
 * SetError. CompleteAuthentication writes into the shared AppDataContext.AuthenticationDetails and
 * reloads network settings, and marks authentication complete only when that reload succeeds. A QR
 * auto-login path, started by a lock file in the app data folder, opens a browser page and then
 * points SsoUrl at a QR login page that uses the same generated id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using ReactiveUI;
using Serilog;
using Splat;
using Newtonsoft.Json;

using Caliburn.Micro;

using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Helpers;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Services;
using Welletec.CrossCutting;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.Abstractions;
using IPlatform = Welletec.Cloud.Abstractions.IPlatform;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.CrossSolution;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// Starts and ends the Login, LoginLoadtime and OnBoarding metrics events around the sign-in
    /// screen. It also shows a busy spinner that follows IsTokenReceived.
    /// </summary>
    public class SsoWebViewModel : ReactiveViewModel, IEnableLogger, IEnableMetricsEventManager, ICanSetup
    {
        private readonly AppDataContext _context;
        private IPlatform _platform;
        private readonly UpdateStatesManager _updateStatesManager;
        private readonly IWindowViewManager _windowViewManager;
        public event Action NavigationRequested;
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        private readonly CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Empty rather than null, so the error and support texts can be bound before SetError
        /// first runs.
        /// </summary>
        private string _errorMessage = "";
        private string _supportMessage = "";
        private string _customerSupportUrl = "";
        private IMetricsEventInfo _loginEvent;
        private readonly NetworkConfigUpdater _networkConfigUpdater;
        private bool _isQRLogin = false;
        private bool _hideWebView = false;
        /// <summary>
        /// Splitting on both '?' and '&amp;' makes the path before the query its own segment.
        /// ParseSsoUrl then skips that segment because it has no single '='.
        /// </summary>
        private static readonly char[] UrlSplitChars = new[] { '?', '&' };
        private static readonly char[] UrlQueryStringSplitChar = new[] { '&' };
        private static readonly char[] QueryParameterSplitChars = new[] { '=' };
        private static readonly Regex UrlRegex = new(@"(https?://[^/]*).*", RegexOptions.Compiled);
        private bool _isLoading = false;
        private bool _isTokenReceived;
        private bool _showWebViewInstallDialog;
        /// <summary>
        /// Like the other expression-bodied members below, this is read from the network config on
        /// every use, so it reflects a config reload without rebuilding the view model.
        /// </summary>
        private string _authResponseUrl => _context.NetworkConfig.Carriers.OAuthResponseUrl;
        private string _qrResponseUrl => "authType=qrAutoLogin";
        private string _qrFailureResponseUrl => "auth/qr";
        private string authMode => _context.NetworkConfig.Carriers.AuthMode;
        /// <summary>
        /// The upper-cased compare makes "oauth", "OAuth" and "OAUTH" all enable the OAuth branch.
        /// An empty or null AuthMode disables it.
        /// </summary>
        private bool _isOAuthEnabled => !string.IsNullOrEmpty(authMode) && authMode.ToUpper().Equals("OAUTH");

        public bool HideWebView
        {
            get => _hideWebView;
            set => this.RaiseAndSetIfChanged(ref _hideWebView, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => this.RaiseAndSetIfChanged(ref _isLoading, value);
        }

        public bool IsTokenReceived
        {
            get => _isTokenReceived;
            set => this.RaiseAndSetIfChanged(ref _isTokenReceived, value);
        }

        /// <summary>
        /// True when the platform reports no WebView browser version; it is set in OnActivate.
        /// </summary>
        public bool ShowWebViewInstallDialog 
        { 
            get => _showWebViewInstallDialog;
            set => this.RaiseAndSetIfChanged(ref _showWebViewInstallDialog, value);
        }

        public ReactiveCommand<Unit, Unit> RegisterAccountCommand { get; }
        public ReactiveCommand<Unit, Unit> CreateAccountCommand { get; }
        public ReactiveCommand<Unit, Unit> WebviewInstallCommand { get; }

        public ReactiveCommand<Unit, Unit> WebviewInstallDialogCloseCommand { get; }

        /// <summary>
        /// Read on each ShowSpinner call, so a new value assigned to it applies to later spinner
        /// updates.
        /// </summary>
        public string BusyMessage = Strings.SignInDalradexBusyMessage;

        public SsoWebViewModel(AppDataContext context, IPlatform platform, UpdateStatesManager updateStatesManager, IWindowViewManager windowViewManager, NetworkConfigUpdater networkConfigUpdater)
        {
            _context = context;
            _platform = platform;
            _updateStatesManager = updateStatesManager;
            _windowViewManager = windowViewManager;
            _networkConfigUpdater = networkConfigUpdater;

            // Without a network config the constructor stops here. LoginUrl, IsSamlEnabled, all
            // commands and the IsTokenReceived subscription then stay unset.
            if (_context.NetworkConfig == null)
            {
                return;
            }

            // SAML counts as enabled either through its own flag or through AuthMode "SAML". OAuth
            // is still checked first below, so AuthMode "OAUTH" wins even when SamlEnabled is
            // true.
            IsSamlEnabled = _context.NetworkConfig.Carriers.SamlEnabled || (!string.IsNullOrEmpty(authMode) && authMode.ToUpper().Equals("SAML"));

            _samlResponseUrlPath = _context.NetworkConfig.Carriers.SamlResponseUrlPath;
            _customerSupportUrl = _context.NetworkConfig.Carriers.SupportUrl??"";

            RegisterAccountCommand = ReactiveCommand.Create(RegisterAccountImpl);
            CreateAccountCommand = ReactiveCommand.Create(CreateAccountImpl);
            WebviewInstallCommand = ReactiveCommand.Create(WebviewInstallIml);
            WebviewInstallDialogCloseCommand = ReactiveCommand.Create(WebviewInstallDialogCloseCommandIml);

            if (_isOAuthEnabled)
            {
                LoginUrl = new Uri(_context.NetworkConfig.Carriers.OAuthLoginUrl).AbsoluteUri;
            }
            else if (IsSamlEnabled)
            {
                LoginUrl = new Uri($"{UrlRegex.Replace(_context.ClientInfo.NabUrl, "$1")}{_context.NetworkConfig.Carriers.SamlLoginUrlPath}").AbsoluteUri;
            }
            else
            {
                // The plain SSO URL carries the redirect target and device details as query
                // parameters. Both application_id and udid take ClientInfo.ApplicationIdentifier,
                // and make is always "Unknown".
                LoginUrl =
                    new Uri(
                        $"{_context.NetworkConfig.Carriers.SsoLoginUrl}?redirect_url={_context.NetworkConfig.Carriers.SsoRedirectUrl}&application_id={_context.ClientInfo.ApplicationIdentifier}&udid={_context.ClientInfo.ApplicationIdentifier}" +
                        $"&make=Unknown&model=" +
                        $"{_context.ClientInfo.AlternatePlatform}&os={_context.ClientInfo.OsFamily}&osv={_context.ClientInfo.OsVersion}").AbsoluteUri;
            }

            // Clears any tokens left from an earlier attempt before a new login URL is loaded.
            ResetAuthenticationDetails();
            // In QR mode the landing page is not loaded here; CheckServerValidation sets SsoUrl
            // itself.
            _isQRLogin = CheckLoginThroughQRScan();
            if (!_isQRLogin)
            {
                // Assigning LoginUrl to SsoUrl also runs OnSsoUrlChanged on it. A login URL
                // without lcid, refresh_token or status parameters changes nothing there.
                Observable.FromAsync(SetOrResetLandingPage).ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe().DisposeWith(_subscriptions);
            }

            // WhenAnyValue also emits the current value on subscribe, so ShowSpinner(false) runs
            // once right away.
            this.WhenAnyValue(x => x.IsTokenReceived)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(x => ShowSpinner(x))
                .DisposeWith(_subscriptions);
                
            CancelCommand = ReactiveCommand.Create(Cancel);
        }

        /// <summary>
        /// Outside QR mode the spinner always shows BusyMessage. In QR mode it shows no text until
        /// a token has arrived, so the wait after opening the browser page has a bare spinner.
        /// </summary>
        public void ShowSpinner(bool isBusy)
        {
            string msg = BusyMessage;
            if(_isQRLogin){
                msg = IsTokenReceived ?BusyMessage : string.Empty;
            }
            ShowGlobalSpinner(isBusy, msg);
        }

        /// <summary>
        /// Returns true only when the autologin.lock file exists and both the microsite and QR
        /// login URLs are configured. CheckServerValidation is then started, but this method does
        /// not wait for it, so true means the QR flow was launched, not that it succeeded.
        /// </summary>
        private bool CheckLoginThroughQRScan()
        {
            string loginLockPath = Path.Combine(CrossSolutionSettings.AppDataPath, "autologin.lock");
            if(!File.Exists(loginLockPath)){
                return false;
            }

            try
            {
                //Check if App has microsite login url to avoid crash
                if( string.IsNullOrEmpty(_context.NetworkConfig?.Carriers?.MicrositeLoginUrl) || string.IsNullOrEmpty(_context.NetworkConfig?.Carriers?.QrLoginUrl))
                {
                    return false;
                }
                CheckServerValidation(loginLockPath);
            }
            catch (Exception ex)
            {
                this.Log().Error(ex.Message, "Failed to auto-login");
                return false;
            }

            return true;
        }
        /// <summary>
        /// The lock file is deleted first, so a later launch does not auto-login again. The same
        /// Guid goes to the browser page and to the web view URL, which ties the two sessions
        /// together.
        /// </summary>
        private async void CheckServerValidation(string filePath)
        {
            try
            {
                // "about:blank" carries no query parameters, so OnSsoUrlChanged takes no action
                // while the browser page opens.
                SsoUrl = "about:blank";
                File.Delete(filePath);
                ShowSpinner(true);
                Guid verifyId = Guid.NewGuid();
                string loginUrl = _context.NetworkConfig.Carriers.MicrositeLoginUrl + verifyId.ToString();
                _platform.OpenWebPage(loginUrl);
                // If LogInCancellationToken fires during this two-second wait, the delay throws.
                // The catch below logs it, and SsoUrl stays at about:blank.
                await Task.Delay(TimeSpan.FromSeconds(2), _context.LogInCancellationToken).ConfigureAwait(false);
                ShowSpinner(false);
                //Load Sso page with new guid
                string ssoPagebaseUrl = _context.NetworkConfig.Carriers.QrLoginUrl;
                // The QR page URL is QrLoginUrl joined with the Guid by Path.Combine, then
                // normalised through Uri.
                SsoUrl = new Uri(Path.Combine(ssoPagebaseUrl, verifyId.ToString())).AbsoluteUri;
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to auto-login");
            }
        }

        /// <summary>
        /// Ends the current Login event as failed and the OnBoarding event as failed. It then
        /// starts a new OnBoarding event recording Login as the drop screen, and a new Login event,
        /// before resetting to the landing page and hiding the view.
        /// </summary>
        private async void Cancel()
        {
            this.GetStartEventInfo(MetricsEvent.Login).EndWithFailure(
                    (MetricsEventProperties.PREVIOUS_SCREEN, string.Empty)
                );
            this.GetStartEventInfo(MetricsEvent.OnBoarding).EndWithFailure();
            var dropOff = this.CreateStartEventInfo(MetricsEvent.OnBoarding);
            dropOff.SetOnBoardScreens(string.Empty, MetricsEvent.Login.Name);
            dropOff.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.Login.Name));
            this.CreateStartEventInfo(MetricsEvent.Login,
                (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, _platform.GetWebViewBrowserVersion()),
                (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, _platform.GetWebViewAssemblyVersion()));

            ResetAuthenticationDetails();

            // RetryLogin starts yet another Login event and raises NavigationRequested before the
            // view is hidden.
            await RetryLogin().ConfigureAwait(false);
            TryHide();

            Locator.Current.GetService<ToolbarManager>().CloseToolbar();
        }

        private void RegisterAccountImpl()
        {
            _platform.OpenWebPage(_context.NetworkConfig.Carriers.RegisterAccountUrl);
        }

        private void CreateAccountImpl()
        {
            _platform.OpenWebPage(_context.NetworkConfig.Carriers.CreateAccountUrl);
        }

        /// <summary>
        /// Sends the user to the download page and closes the sign-in view. A Webview2Prompt event
        /// with reason "login" is recorded.
        /// </summary>
        private void WebviewInstallIml() {
            _platform.OpenWebPage(Constants.CLOUD_DOWNLOAD_URL);
            HideSsoWebView();
            this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt, (MetricsEventProperties.REASON, "login"));
        }

        /// <summary>
        /// Dismissing the install dialog closes the view the same way, but records the
        /// Webview2Prompt event as a failure.
        /// </summary>
        private void WebviewInstallDialogCloseCommandIml() 
        {
            HideSsoWebView();
            this.CreateSingleEventInfo(MetricsEvent.Webview2Prompt, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, "login"));
        }

        private void HideSsoWebView()
        {
            TryHide();
            Locator.Current.GetService<ToolbarManager>().CloseToolbar();
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // With a mandatory update pending, the screen closes instead of starting login
            // metrics. The install-dialog check below runs in both cases.
            if (_updateStatesManager.IsMandatoryUpdateAvailable)
            {
                TryCloseAsync();
            }
            else
            {
                // Fetches the running OnBoarding event before a new Login event is started. The
                // drop screen is then recorded on that OnBoarding event.
                var dropOff = this.GetStartEventInfo(MetricsEvent.OnBoarding);
                this.CreateStartEventInfo(MetricsEvent.Login,
                (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, _platform.GetWebViewBrowserVersion()),
                (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, _platform.GetWebViewAssemblyVersion()));

                dropOff.SetOnBoardScreens(string.Empty, MetricsEvent.Login.Name);
                dropOff.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.Login.Name));
            }
            // An empty WebView browser version is treated as the runtime being absent, and the
            // install dialog is shown.
            ShowWebViewInstallDialog = string.IsNullOrEmpty(_platform.GetWebViewBrowserVersion());
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);

            // Ends the load-time event once the view has loaded.
            this.GetStartEventInfo(MetricsEvent.LoginLoadtime).End();
        }

        /// <summary>
        /// All parameters default to empty. When called from OnSsoUrlChanged, only userId and
        /// refreshToken are passed, so nabToken is empty, IsTokenReceived becomes false and the
        /// NabToken failure event below is recorded.
        /// </summary>
        public async void CompleteAuthentication(string userId = "", string refreshToken = "", string locationUri = "", string dalradexUserId = "", string dalradexUserType = "", string vzUserLob = "", string nabToken = "", string dvToken = "") 
        {
            // Hides the web view while settings load. It is shown again only if loading fails.
            HideWebView = true;
            IsTokenReceived = !string.IsNullOrEmpty(nabToken);
 
            // Matching ignores case. If vzUserLob names no DalradexLOB member, the parse fails and
            // LineOfBusiness gets the enum's default value.
            _ = Enum.TryParse(vzUserLob, true, out DalradexLOB userLineOfBusiness);

            _context.AuthenticationDetails.UserId = userId;
            _context.AuthenticationDetails.DalradexUserId = dalradexUserId;
            _context.AuthenticationDetails.DalradexUserType = dalradexUserType;
            _context.AuthenticationDetails.LineOfBusiness = userLineOfBusiness;
            _context.AuthenticationDetails.NabToken = nabToken;
            _context.AuthenticationDetails.RefreshToken = refreshToken;
            _context.AuthenticationDetails.LocationUri = locationUri;
            _context.AuthenticationDetails.ErrorStatus = 0;
            
            // Keeps only the scheme and host of locationUri as the data-center location. A null
            // locationUri gives an empty string.
            _context.ClientInfo.DataCenterLocation = UrlRegex.Replace(locationUri??"", "$1");

            _context.AuthenticationDetails.DvToken = dvToken;
            
            // The network config must point at the login response's location before LoadSettings
            // runs, because the settings are reloaded from there.
            NetworkConfig.UpdateLocationUriFromLoginResponse(_context.AuthenticationDetails.LocationUri);

            // ConfigureAwait(false) means the code after this await may run off the UI thread.
            // SetError itself marshals its UI updates through OnUIThread.
            if (await _networkConfigUpdater.LoadSettings().ConfigureAwait(false))
            {
                _context.AuthenticationDetails.SetAuthenticationComplete(AuthenticationDetails.AuthenticationCompleteResult.Success);
            }
            else
            {
                IsTokenReceived = false;
                HideWebView = false;
                // Error status 1 is both stored in AuthenticationDetails and shown to the user,
                // with the location URI in the message.
                ResetAuthenticationDetails(1, "Error while loading local settings for : " + _context.AuthenticationDetails.LocationUri);
                SetError(1, "Error while loading local settings for : " + _context.AuthenticationDetails.LocationUri);
            }

            if(!IsTokenReceived){
                this.CreateSingleEventInfo(MetricsEvent.NabToken, MetricsEventOperationResult.Failure, (MetricsEventProperties.REASON, "NabToken is empty"));
            }
        }

        /// <summary>
        /// Clears the user id, both tokens and the location, and records the given error.
        /// DalradexUserId, DalradexUserType, LineOfBusiness and DvToken keep their previous values.
        /// </summary>
        public void ResetAuthenticationDetails(int errorStatus = 0, string errorMessage = "")
        {
            this.Log().Debug($"{nameof(SsoWebViewModel)}.ResetAuthenticationDetails({errorStatus},{errorMessage})");

            _context.AuthenticationDetails.UserId = "";
            _context.AuthenticationDetails.NabToken = "";
            _context.AuthenticationDetails.RefreshToken = "";
            _context.AuthenticationDetails.LocationUri = "";
            _context.AuthenticationDetails.ErrorStatus = errorStatus;
            _context.AuthenticationDetails.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// ConfigureAwait(true) resumes on the captured context, so DisplayError and the
        /// NavigationRequested handlers run where the call came from.
        /// </summary>
        public async Task RetryLogin()
        {
            this.CreateStartEventInfo(MetricsEvent.Login,
                        (MetricsEventProperties.WEBVIEW_BROWSER_VERSION, _platform.GetWebViewBrowserVersion()),
                        (MetricsEventProperties.WEBVIEW_ASSEMBLY_VERSION, _platform.GetWebViewAssemblyVersion()));

            // If SsoUrl already equals LoginUrl, the setter does nothing, but NavigationRequested
            // below still fires.
            await SetOrResetLandingPage().ConfigureAwait(true);
            DisplayError = false;
            NavigationRetry();
        }

        public void NavigationRetry()
        {
            NavigationRequested?.Invoke();
        }

        public void CopyToClipboard()
        {
            _platform.CopyToClipboard(ErrorMessage);
        }

        public string LoginUrl
        {
            get;
        }
        public void GetMetricsForAutoLogin()
        {
            this.GetStartEventInfo(MetricsEvent.Login).AddProperties((MetricsEventProperties.AUTH_MODE, "auto-login"));
        }

        /// <summary>
        /// Splits only on '&amp;', so the first segment still holds the path and '?'. For
        /// "...?authType=qr&amp;sessionId=7", the first segment containing "authType" splits on '='
        /// into "...?authType" and "qr", giving AUTH_TYPE "qr" and session "7". Missing keys keep
        /// the defaults "Access Manager" and an empty session.
        /// </summary>
        public void PublishLoginMetrics(string loginRequestUrl)
        {
            var authType = "Access Manager";
            var session = string.Empty;
            var urlArray = string.IsNullOrEmpty(loginRequestUrl) ? new() : new List<string>(loginRequestUrl.Split(UrlQueryStringSplitChar));
            if (urlArray.Count > 0)
            {
                // Find uses substring matching and returns the first hit, so a segment that merely
                // contains "authType" somewhere also matches.
                var authQuery = urlArray.Find(f => f.Contains("authType"));
                if (authQuery != null)
                {
                    var queryParts = authQuery.Split( QueryParameterSplitChars);
                    if (queryParts.Length > 1)
                        authType = queryParts[1];
                }

                var sessionQuery = urlArray.Find(f => f.Contains( "sessionId" ));
                if (sessionQuery != null)
                {
                    var queryParts = sessionQuery.Split( QueryParameterSplitChars);
                    if (queryParts.Length > 1)
                        session = queryParts[1];
                }
            }
            this.GetStartEventInfo(MetricsEvent.Login)
                .End(
                    (MetricsEventProperties.AUTH_TYPE, authType),
                    (MetricsEventProperties.LOCALYTICS_SESSION, session)
                );
        }

        /// <summary>
        /// Records the error on the running Login event and logs it with the cloud-error prefix.
        /// The bound properties are then updated on the UI thread.
        /// </summary>
        public void SetError(int code, string message, bool encrypt = false)
        {
            this.GetStartEventInfo(MetricsEvent.Login).Error(MetricsEventOperationResult.AuthenticationError,
                (MetricsEventProperties.RESULT_MSG, $"{nameof(SsoWebViewModel)}.SetError({code},{message},{encrypt})"),
                (MetricsEventProperties.ERROR_MSG, $"{nameof(SsoWebViewModel)}.SetError({code},{message},{encrypt})"),
                (MetricsEventProperties.CULPRIT, MetricsEventOperationResult.AuthenticationError.Name));

            this.Log().Info(Constants.IncludeFromCloudErrorMetricsEvent + $"{nameof(SsoWebViewModel)}.SetError({code},{message},{encrypt})");
            _platform.OnUIThread(() =>
            {
                // With encrypt set, the message is shown only after Rot13, then Base64, then Rot13
                // again; an empty message is passed through unchanged. Otherwise the plain
                // template receives the message and the code.
                ErrorMessage = encrypt ? string.Format(Strings.SsoWebViewErrorEncryptedInfo, string.IsNullOrEmpty(message) ? message : Rot13.Transform(Base64.Encode(Rot13.Transform(message)))) :
                    string.Format(Strings.SsoWebViewErrorPlainTextInfo, message, code);

                // The link wording is used only when a support URL is configured.
                SupportMessage = string.IsNullOrEmpty(CustomerSupportUrl) ?
                    Strings.SsoWebViewErrorCustomerSupportGenericText : Strings.SsoWebViewErrorCustomerSupportLinkText;

                DisplayError = true;
            });
        }

        /// <summary>
        /// Parses the stored field, which already equals value once the setter has run. URLs with
        /// neither a completion nor an error marker are ignored.
        /// </summary>
        private void OnSsoUrlChanged(string value)
        {
            var result = ParseSsoUrl(_ssoUrl);
            if (!result.complete && !result.error) return;

            // Completion takes priority. A URL where status is followed later by lcid or
            // refresh_token has both flags set, and it completes.
            if (result.complete)
            {
                CompleteAuthentication(result.userId, result.refreshToken);
            }
            else if (result.error)
            {
                ResetAuthenticationDetails(result.errorStatus);
                SetError(result.errorStatus, Strings.SsoWebViewErrorMessageGeneric);
            }
        }

        private string _ssoUrl;
        public string SsoUrl
        {
            get => _ssoUrl;
            set
            {
                // OnSsoUrlChanged runs only on a real change, so setting the same URL twice does
                // not parse or authenticate twice.
                if (value != _ssoUrl)
                {
                    this.RaiseAndSetIfChanged(ref _ssoUrl, value);
                    OnSsoUrlChanged(value);
                }
            }
        }

        private bool _displayError;
        public bool DisplayError
        {
            get => _displayError;
            set => this.RaiseAndSetIfChanged(ref _displayError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => this.RaiseAndSetIfChanged(ref _errorMessage, value);
        }

        public string SupportMessage
        {
            get => _supportMessage;
            set => this.RaiseAndSetIfChanged(ref _supportMessage, value);
        }

        public string CustomerSupportUrl
        {
            get => _customerSupportUrl;
            set => this.RaiseAndSetIfChanged(ref _customerSupportUrl, value);
        }

        /// <summary>
        /// Segments that do not split into exactly two parts on '=' are skipped, so any value that
        /// itself contains '=' is ignored. Later keys override earlier ones. For example,
        /// "p?lcid=42&amp;status=5" yields complete false, error true, errorStatus 5, and a
        /// non-numeric status yields errorStatus 0.
        /// </summary>
        public (bool complete, bool error, string userId, string refreshToken, int errorStatus) ParseSsoUrl(string url)
        {
            var parameters = url.Split(UrlSplitChars);
            (bool complete, bool error, string userId, string refreshToken, int errorStatus) results = (false, false, null, null, 0);

            foreach (var parameter in parameters)
            {
                var parts = parameter.Split(QueryParameterSplitChars);
                if (parts.Length != 2)
                    continue;
                switch (parts[0])
                {
                    case "lcid":
                        results.complete = true;
                        results.userId = parts[1];
                        break;
                    case "refresh_token":
                        results.complete = true;
                        results.refreshToken = parts[1];
                        break;
                    case "status":
                        results.error = true;
                        results.complete = false;
                        int.TryParse(parts[1], out var statusCode);
                        results.errorStatus = statusCode;
                        break;
                }
            }

            return results;
        }

        /// <summary>
        /// Runs synchronously. It only sets SsoUrl to LoginUrl, and that assignment is what
        /// triggers parsing.
        /// </summary>
        private async Task SetOrResetLandingPage()
        {
            var url = LoginUrl;
            SsoUrl = url;
        }

        /// <summary>
        /// Fills the embedded SsoWebPageTemplate.html with the two URLs and overwrites
        /// SsoWebPage.html in the app data folder. It returns that file's URI, or loginUrl if
        /// reading or writing fails. The resource-name lookup happens before the try block.
        /// </summary>
        private async Task<string> GetTemplatedSsoWebPage(string loginUrl, string registrationUrl)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The template must be the only embedded resource whose name ends with
            // SsoWebPageTemplate.html, matched without regard to case.
            var ssoPageTemplate =
                assembly.GetManifestResourceNames().SingleElement(x => x.EndsWith("SsoWebPageTemplate.html", StringComparison.OrdinalIgnoreCase));
            var ssoWebPageFileName = Path.Combine(CrossSolutionSettings.AppDataPath, "SsoWebPage.html");
            try
            {
                string contents;
                using (var stream = assembly.GetManifestResourceStream(ssoPageTemplate))
                using (var reader = new StreamReader(stream))
                    contents = (await reader.ReadToEndAsync().ConfigureAwait(false))
                        .Replace("[url:loginUrl]", loginUrl)
                        .Replace("[url:registrationUrl]", registrationUrl);

                // NOTE: Intentionally surround the stream with a using statement... Do not chain with above statement.
                using (var stream = File.Open(ssoWebPageFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var encoded = Encoding.UTF8.GetBytes(contents);
                    await stream.WriteAsync(encoded, 0, encoded.Length).ConfigureAwait(false);
                }

                return new Uri(ssoWebPageFileName).AbsoluteUri;
            }
            catch
            {
                return loginUrl;
            }
        }

        /// <summary>
        /// A prefix match against the configured OAuth response URL, read from config on each call.
        /// </summary>
        internal bool IsAuthResponseUrl(string url)
        {
            return url.StartsWith(_authResponseUrl);
        }

        /// <summary>
        /// Both QR checks are plain substring matches on fixed fragments anywhere in the URL.
        /// </summary>
        internal bool IsQrResponseUrl(string url)
        {
            return url.Contains(_qrResponseUrl);
        }

        internal bool IsQrFailureResponseUrl(string url)
        {
            return url.Contains(_qrFailureResponseUrl);
        }
        
        private bool _isSamlEnabled;
        public bool IsSamlEnabled
        {
            get => _isSamlEnabled;
            set => this.RaiseAndSetIfChanged(ref _isSamlEnabled, value);
        }

        private string _samlResponseUrlPath;
        public string SamlResponseUrlPath
        {
            get => _samlResponseUrlPath;
            set => this.RaiseAndSetIfChanged(ref _samlResponseUrlPath, value);
        }

        /// <summary>
        /// Shows the generic error dialog and marks authentication as an unrecoverable failure. It
        /// then closes all screens and brings the toolbar back.
        /// </summary>
        public void HandleUnrecoverableError(Exception ex)
        {
            this.Log().Error(ex, "Failed to initialize WebView2; failed to load login URL.");

            _windowViewManager.DisplayModalDialog<MasterViewModel, GenericErrorViewModel>(_context.LogInCancellationToken);
            _context.AuthenticationDetails.SetAuthenticationComplete(AuthenticationDetails.AuthenticationCompleteResult.UnrecoverableFailure);
            _windowViewManager.CloseAllScreens();

            // A failure to show the toolbar is logged and goes no further, so the caller never
            // sees an exception from this step.
            try
            {
                Locator.Current.GetService<ToolbarManager>()?.ShowToolbar();
            }
            catch (Exception ex2)
            {
                this.Log().Error(ex2, "Failed to show toolbar");
            }
        }

        /// <summary>
        /// Read from the network config on every access, with no cached copy.
        /// </summary>
        public string OttRegistrationUrl 
        {
            get => _context.NetworkConfig.Carriers.OttRegistrationUrl;
        }
    }
}
