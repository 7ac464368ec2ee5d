// Stand-in for the network configuration service, the update manifest, the installer download and the web pages
// the configuration links to, with the sign-in page (a plain stand-in: it asks for a user name and answers at the
// OAuth-response address with the XML reply of a session for that user). Every URL in the configuration names this server (taken from the request's host).
namespace Welletec.Stubs.CloudServer
{
    public static class ConfigRoutes
    {
        public const string ApmAuthToken = "apm-intake";

        public record TermsAcceptance(string userId, string version, string acceptedDate);

        public static void Map(WebApplication app)
        {
            app.MapGet("/network-config/global", (HttpRequest request, string opco) => Results.Json(NetworkConfig(request, opco, "global")));
            app.MapGet("/network-config/local", (HttpRequest request, string opco) => Results.Json(NetworkConfig(request, opco, "local")));

            // Start options: --update-version offers that version; --update-installer names the file the download serves.
            var updateState = app.Services.GetRequiredService<ServerState>();
            updateState.UpdateVersion = app.Configuration["update-version"] ?? updateState.UpdateVersion;
            var installerFile = app.Configuration["update-installer"];
            var installerName = string.IsNullOrEmpty(installerFile) ? "installer.msi" : Path.GetFileName(installerFile);

            app.MapGet("/network-config/update", (HttpRequest request, ServerState state) => Results.Json(new
            {
                updateVersion = state.UpdateVersion,
                latestMandatoryVersion = state.LatestMandatoryVersion,
                updateUrl = $"{CloudServerApp.BaseUrl(request)}/downloads/{Uri.EscapeDataString(installerName)}",
                isMandatory = Version.Parse(state.LatestMandatoryVersion) >= Version.Parse(state.UpdateVersion)
            }));

            app.MapGet("/downloads/{name}", (string name, ServerState state) => name != installerName ? Results.NotFound()
                : string.IsNullOrEmpty(installerFile)
                    ? Results.File(System.Text.Encoding.UTF8.GetBytes($"Dalradex Cloud installer {state.UpdateVersion}\n"),
                        "application/x-msi", $"DalradexCloud-{state.UpdateVersion}.msi")
                    : Results.File(Path.GetFullPath(installerFile), "application/octet-stream", installerName));

            // Sign-in stand-in: the page asks only for a user name; the session goes to that user. The page ends at
            // the OAuth-response address, with the XML reply the sign-in view reads there.
            app.MapGet("/web/sso-login", () => Results.Content(
                "<html><body><form method=\"get\" action=\"/web/oauth-response\">" +
                "<label>User <input name=\"user\"/></label> <button type=\"submit\">Sign in</button></form></body></html>", "text/html"));

            app.MapGet("/web/oauth-response", (string user, HttpRequest request, ServerState state) =>
            {
                if (string.IsNullOrWhiteSpace(user))
                {
                    return Results.Content("<response><status><code>400</code><msg>user is required</msg></status></response>",
                        "text/xml", statusCode: 400);
                }

                static System.Xml.Linq.XElement E(string name, params object[] content) => new(name, content);

                lock (state.Sync)
                {
                    state.GetOrCreateAccount(user);
                    var reply = E("response", new System.Xml.Linq.XAttribute("userid", user), new System.Xml.Linq.XAttribute("type", "MDN"),
                        E("lob", "wireless"), E("lcid", user), E("refreshtoken", state.IssueToken("rt", user)),
                        E("nabtoken", state.IssueToken("nab", user)), E("dvtoken", state.IssueToken("dv", user)),
                        E("locationuri", CloudServerApp.BaseUrl(request)), E("status", E("code", 0), E("msg", "success")));
                    return Results.Content(reply.ToString(), "text/xml");
                }
            });

            // The terms page also answers, as JSON, the version in force and the version the user accepted.
            app.MapGet("/web/terms/version", (ServerState state) => Results.Json(new { version = state.TermsVersion }));

            app.MapGet("/web/terms/accepted", (HttpRequest r, ServerState s) => NabRoutes.With(r, s, a =>
                Results.Json(new { version = a.AcceptedTermsVersion ?? string.Empty })));

            app.MapPost("/web/terms/accepted", (TermsAcceptance body, HttpRequest r, ServerState s) => NabRoutes.With(r, s, a =>
            {
                a.AcceptedTermsVersion = body.version;
                return Results.Json(new { version = a.AcceptedTermsVersion });
            }));

            // Help articles: the how-to-back-up link gets an article number appended by the client.
            app.MapGet("/web/help/{**article}", (string article) =>
                Results.Content($"<html><body><h1>Help: {System.Net.WebUtility.HtmlEncode(article)}</h1></body></html>", "text/html"));

            app.MapGet("/web/{page}", (string page) =>
                Results.Content($"<html><body><h1>{System.Net.WebUtility.HtmlEncode(page)}</h1></body></html>", "text/html"));
        }

        private static object NetworkConfig(HttpRequest request, string opco, string scope)
        {
            var b = CloudServerApp.BaseUrl(request);
            return new
            {
                scope,
                opco,
                carriers = new
                {
                    serviceUrl = b,
                    atpUrl = $"{b}/atp",
                    nabUrl = $"{b}/nab",
                    desktopUpdateUrl = $"{b}/network-config/update",
                    apmUrl = $"{b}/apm/intake/v2/events",
                    apmAuthToken = ApmAuthToken,
                    stagingApmUrl = $"{b}/apm/intake/v2/events",
                    stagingApmAuthToken = ApmAuthToken,
                    disableMetricsHeartBeats = false,
                    authMode = "SSO",
                    samlEnabled = false,
                    samlLoginUrlPath = "/web/saml-login",
                    samlResponseUrlPath = "/web/saml-response",
                    ssoLoginUrl = $"{b}/web/sso-login",
                    ssoRedirectUrl = $"{b}/web/sso-redirect",
                    oAuthLoginUrl = $"{b}/web/oauth-login",
                    oAuthResponseUrl = $"{b}/web/oauth-response",
                    ottLoginUrl = $"{b}/web/ott-login",
                    ottRegistrationUrl = $"{b}/web/ott-registration",
                    ottRegistrationUrlPath = "/web/ott-registration",
                    qrLoginUrl = $"{b}/web/qr-login",
                    micrositeLoginUrl = $"{b}/web/microsite-login",
                    registerAccountUrl = $"{b}/web/register",
                    createAccountUrl = $"{b}/web/create-account",
                    pwaUrl = $"{b}/web/dashboard",
                    isPwaEnabled = true,
                    downloadFilesUrl = $"{b}/web/download-files",
                    backtrackRecoverURL = $"{b}/web/backtrack-recover",
                    backtrackRestoreURL = $"{b}/web/backtrack-restore",
                    termsAndConditionUrl = $"{b}/web/terms",
                    privacyPolicyUrl = $"{b}/web/privacy",
                    californiaPrivacyURL = $"{b}/web/privacy-california",
                    healthPrivacyURL = $"{b}/web/privacy-health",
                    supportUrl = $"{b}/web/support",
                    faqUrl = $"{b}/web/faq",
                    helpFrequently2 = $"{b}/web/help/frequently-2",
                    helpFrequently3 = $"{b}/web/help/frequently-3",
                    helpHowTo1 = $"{b}/web/help/how-to-1",
                    helpHowTo2 = $"{b}/web/help/how-to-back-up/",
                    helpHowTo3 = $"{b}/web/help/how-to-3",
                    helpHowTo4 = $"{b}/web/help/how-to-4",
                    helpHowTo5 = $"{b}/web/help/how-to-5",
                    helpEmail = "support@example.org",
                    learnMoreUrl = $"{b}/web/learn-more",
                    gotoMyDalradexURL = $"{b}/web/my-account",
                    vzCloudWebPageUrl = $"{b}/web/cloud",
                    customerCareContactNumber = "000-000-0000",
                    releaseNotesEnabled = true,
                    windowsReleaseNotesURL = $"{b}/web/release-notes-windows",
                    macReleaseNotesURL = $"{b}/web/release-notes-mac",
                    keyPinning = new { maxAge = 0, pins = Array.Empty<object>() }
                },
                config = new
                {
                    dvEndpointPrefix = "dv/",
                    updateCheckPeriodMinutes = 240,
                    maxUploadSize = 10L * 1024 * 1024 * 1024,
                    dailyUploadLimit = 200L * 1024 * 1024 * 1024,
                    dailyUploadWarningLimit = 150L * 1024 * 1024 * 1024,
                    dailyUploadLimitAfterMonthlyLimit = 20L * 1024 * 1024 * 1024,
                    dailyUploadWarningLimitAfterMonthlyLimit = 15L * 1024 * 1024 * 1024,
                    monthlyUploadLimit = 2000L * 1024 * 1024 * 1024,
                    monthlyUploadWarningLimit = 1500L * 1024 * 1024 * 1024,
                    feedBackResetDays = 90,
                    fileListRefreshTime = 5
                }
            };
        }
    }
}
