/*
 * Shows the license agreement text and records whether the user accepts or declines it; the window
 * refuses to close until one of the two has been chosen.
 */
using ReactiveUI;
using Welletec.Cloud.UI.Models;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.ViewModels
{
    public class EulaViewModel : ReactiveViewModel
    {
        private readonly AppDataContext _context;
        private string _licenseContents;
        private bool? _userResponse;

        public EulaViewModel(AppDataContext context)
        {
            _context = context;
            // Line endings become the platform newline; the pattern tries "\r\n" and "\n\r" before
            // single characters, so a CRLF pair becomes one break, not two.
            _licenseContents = SanitizeText(context.LicenseAgreement.Text);
        }

        public string LicenseContents
        {
            get => _licenseContents;
            set => this.RaiseAndSetIfChanged(ref _licenseContents, value);
        }

        private void OnUserResponse(bool accepted)
        {
            _userResponse = accepted;
            TryCloseAsync(true);
            _context.UserInteractions.SetLicenseAgreementComplete(accepted);
        }

        public void Accept()
        {
            OnUserResponse(true);
        }

        public void Decline()
        {
            OnUserResponse(false);
        }

        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            // OnUserResponse sets _userResponse before calling TryCloseAsync, so that close
            // request passes this check.
            return _userResponse != null ? base.CanCloseAsync(cancellationToken) : Task.FromResult(false);
        }

        private string SanitizeText(string text)
        {
            return Regex.Replace(text, "\\r\\n|\\n\\r|\\n|\\r", System.Environment.NewLine);
        }
    }
}
