/*
 * Drives the registration step. The command resets the error flag and asks RegisterOTT for a
 * registration page built from the carrier's URL path and the stored authentication details. On
 * success the returned temporary HTML file is opened with the system shell and the view closes
 * itself; on failure ShowRegistrationError is raised for the view.
 */
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System.Diagnostics;
using System.Reactive;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.ViewModels
{
    public class RegisterViewModel : ReactiveViewModel
    {
        private readonly AppDataContext _context;

        /// <summary>
        /// Backing field for ShowRegistrationError, which raises change notifications only when the
        /// value actually changes.
        /// </summary>
        private bool _showRegistrationError;

        public RegisterViewModel(AppDataContext context)
        {
            _context = context;

            RegisterCommand = ReactiveCommand.CreateFromTask(RegisterCommandImpl);
        }

        public ReactiveCommand<Unit, Unit> RegisterCommand { get; }

        public bool ShowRegistrationError
        {
            get => _showRegistrationError;
            set => this.RaiseAndSetIfChanged(ref _showRegistrationError, value);
        }

        private async Task RegisterCommandImpl()
        {
            // Cleared first so that a retry hides the error left by an earlier failed attempt.
            ShowRegistrationError = false;

            var registerOttResult = await RegisterOTT.Load(_context.NetworkConfig.Carriers.OttRegistrationUrlPath,
                _context.AuthenticationDetails.DalradexUserId,
                _context.AuthenticationDetails.UserId,
                _context.AuthenticationDetails.NabToken)
                .ConfigureAwait(true);

            if (registerOttResult.LoadFailed == false)
            {
                // UseShellExecute lets the operating system open the HTML file with its default
                // handler, because the file is not an executable.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = registerOttResult.TempHtmlFile,
                    UseShellExecute = true,
                });
                // Once the Register-OTT is launched without ERROR close the RegisterPopup.
                _ = TryCloseAsync();
            }
            else
            {
                ShowRegistrationError = true;
            }
        }
    }
}
