using System.IO;
using System.Net;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Prepares the one-time-token registration page: a temporary HTML file whose form posts the signed-in
    /// user's ids and account token to the registration URL as soon as the browser opens it.
    /// </summary>
    public class RegisterOTT
    {
        public bool LoadFailed { get; private set; }

        public string TempHtmlFile { get; private set; }

        public static async Task<RegisterOTT> Load(string registrationUrl, string dalradexUserId, string userId, string nabToken)
        {
            if (string.IsNullOrEmpty(registrationUrl) || string.IsNullOrEmpty(nabToken))
            {
                LogHost.Default.Warn("OTT registration page not prepared: no registration URL or account token.");
                return new RegisterOTT { LoadFailed = true };
            }

            var html = "<!DOCTYPE html>\n<html>\n<body onload=\"document.forms[0].submit()\">\n"
                + $"<form method=\"post\" action=\"{WebUtility.HtmlEncode(registrationUrl)}\">\n"
                + Field("dalradexUserId", dalradexUserId)
                + Field("userId", userId)
                + Field("nabToken", nabToken)
                + "</form>\n</body>\n</html>\n";

            try
            {
                var file = Path.Combine(Path.GetTempPath(), $"RegisterOTT_{Guid.NewGuid():N}.html");
                await File.WriteAllTextAsync(file, html).ConfigureAwait(false);
                return new RegisterOTT { TempHtmlFile = file };
            }
            catch (Exception exception)
            {
                LogHost.Default.Warn(exception, "OTT registration page could not be written.");
                return new RegisterOTT { LoadFailed = true };
            }
        }

        private static string Field(string name, string value)
        {
            return $"<input type=\"hidden\" name=\"{name}\" value=\"{WebUtility.HtmlEncode(value ?? string.Empty)}\" />\n";
        }
    }
}
