using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.Core;
using Welletec.Cloud.Net;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Startup;
using Welletec.Cloud.UI.ViewModels;
using Welletec.Cloud.UI.ViewModels.Pwa;
using Welletec.CrossCutting;
using Welletec.Stubs.CloudServer;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The network check, the invite dialog's screen and the web dashboard's address through the program's own
    /// composition (the bootstrapper's, without the WPF shell) against the server stand-in; only hosts are doubles.
    /// </summary>
    [Collection("Locator")]
    public class NetworkCheckAndInviteTests : IClassFixture<CloudServerFixture>
    {
        private static CancellationToken Ct => CancellationToken.None;
        private readonly CloudServerFixture _server;

        public NetworkCheckAndInviteTests(CloudServerFixture server)
        {
            _server = server;
            TestSessions.BuildContainer();
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        [Fact]
        public void TheNetworkCheckAsksTheHostItsSettingNamesAndClearsTheOfflineNotice()
        {
            var notices = Get<ClientStatus>().SysTrayNotifications;

            // The fixture's setting names the stand-in: its host is pinged, its root page loaded.
            Assert.True(Get<INetworkEventsListener>().VerifyNetworkAvailability());
            Assert.False(notices.Any(n => n == SysTrayToastNotification.NoInternetConnection));
        }

        [Fact]
        public async Task TheInviteDialogSendsOnlyWithANameAndAnEmailAndListsTheInvitation()
        {
            await TestSessions.SignInAsync("inv");

            var screen = Get<UserManagementViewModel>();
            screen.InviteUserCommand.Execute().Subscribe();
            screen.EmailInviteMemberCommand.Execute().Subscribe();
            Assert.True(screen.ShowEmailInviteMemberDialog);
            // Leaving the empty fields arms the dialog's own checks (bound to the dialog); Send cannot run.
            screen.ValidateDisplayNameCommand.Execute().Subscribe();
            screen.ValidateEmailCommand.Execute().Subscribe();
            Assert.True(screen.IsLostFocusOrKeyUpOnNickName && screen.IsLostFocusOrKeyUpOnEmail);
            Assert.False(await screen.SendInviteCommand.CanExecute.FirstAsync());

            screen.DisplayUserName = "Mo";
            screen.UserEmail = "mo@example.org";
            Assert.True(await screen.SendInviteCommand.CanExecute.FirstAsync());
            screen.SendInviteCommand.Execute().Subscribe();

            await TestSessions.WaitFor(() => !screen.ShowEmailInviteMemberDialog &&
                screen.UserList.Any(u => u.UserId == "mo@example.org" && u.InviteStatus == InvitationStatus.Invited));
            Assert.Contains((await Get<IInviteService>().GetInviteSummaryAsync(Ct)).InvitedMembers, m => m.UserId == "mo@example.org");
        }

        [Fact]
        public async Task TheStandInStartedOnHttpsHandsOutADashboardAddressTheDashboardAccepts()
        {
            // The host's TLS set-up: a certificate for 127.0.0.1 that this user trusts.
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(System.Net.IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var pfx = Path.Combine(TestEnvironment.Root, "stand-in-" + Guid.NewGuid().ToString("N") + ".pfx");
            File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx, "pw"));
            using var trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            using var publicPart = X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert));
            trusted.Add(publicPart);

            await using var https = CloudServerApp.Build(new[]
            {
                "--urls", "https://127.0.0.1:0",
                "--Kestrel:Certificates:Default:Path=" + pfx, "--Kestrel:Certificates:Default:Password=pw"
            });
            await https.StartAsync();
            var networkConfigUrl = Environment.GetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL");
            Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", https.Urls.First());
            try
            {
                await Get<NetworkConfigUpdater>().UpdateGlobalSettingsAsync(true);
                var dashboard = Get<PwaViewModel>();

                Assert.StartsWith(https.Urls.First() + "/", dashboard.DashboardUrl);
                Assert.True(dashboard.ValidateDomain(new Uri(dashboard.DashboardUrl)));
                // The same stand-in reached over http would be refused by the unchanged check.
                Assert.False(dashboard.ValidateDomain(new Uri(_server.BaseUrl + "/web/dashboard")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELLETEC_NETWORK_CONFIG_URL", networkConfigUrl);
                trusted.Remove(publicPart);
                await https.StopAsync();
            }
        }
    }
}
