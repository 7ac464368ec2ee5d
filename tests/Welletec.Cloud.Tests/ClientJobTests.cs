using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Splat;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.Abstractions.UserManagement;
using Welletec.Cloud.Core;
using Welletec.Cloud.Data;
using Welletec.Cloud.Metrics;
using Welletec.Cloud.Tools;
using Welletec.Cloud.Net;
using Welletec.Cloud.Net.Nab;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.SharedModel.Services;
using Welletec.Cloud.UI.Models;
using Welletec.Cloud.UI.Platform;
using Welletec.Cloud.UI.Startup;
using Welletec.Cloud.UI.Update;
using Welletec.CrossCutting;
using Xunit;

namespace Welletec.Cloud.Tests
{
    /// <summary>
    /// The account, plan, member, e-mail, vault and update jobs through the program's own classes, registered as the
    /// program's container registers them; only hosts (platform, windows, credential store, DPAPI, installer) are doubles.
    /// </summary>
    [Collection("Locator")]
    public class ClientJobTests : IClassFixture<CloudServerFixture>
    {
        private readonly AppDataContext _context;

        public ClientJobTests(CloudServerFixture server)
        {
            Locator.SetLocator(new ModernDependencyResolver());
            var r = Locator.CurrentMutable;
            r.RegisterConstant(HostDouble.Create<IPlatform>());
            r.RegisterConstant(HostDouble.Create<IWindowViewManager>());
            r.RegisterConstant(HostDouble.Create<IMetricsEventPublisher>());
            r.RegisterConstant<ICredentialStore>(new MemoryCredentialStore());
            r.RegisterConstant<IDeviceProtector>(new PlainDeviceProtector());
            r.RegisterConstant(ClientInfo.Instance);
            ContainerExtensions.RegisterLazySingleton<ISecureStorageService, WindowsSecureStorageService>(r);
            ContainerExtensions.RegisterLazySingleton<ISettingsDbConnection, SettingsDbConnection>(r);
            ContainerExtensions.RegisterLazySingleton<UserSettings>(r);
            ContainerExtensions.RegisterLazySingleton<AppStatus>(r);
            ContainerExtensions.RegisterLazySingleton<ClientStatus>(r);
            ContainerExtensions.RegisterLazySingleton<AppDataContext>(r);
            ContainerExtensions.RegisterLazySingleton<AppSettings>(r);
            ContainerExtensions.RegisterLazySingleton<IFeatureValueProvider, OverrideConfigProvider>(r);
            ContainerExtensions.RegisterLazySingleton<PlansApi>(r);
            ContainerExtensions.RegisterLazySingleton<PlanSelectionFeature>(r);
            r.RegisterLazySingleton(() => Locator.Current.GetService<PlanSelectionFeature>().PlansApi);
            ContainerExtensions.RegisterLazySingleton<IAccountApi, AccountApi>(r);
            ContainerExtensions.RegisterLazySingleton<IInviteService, InviteAPI>(r);
            ContainerExtensions.RegisterLazySingleton<ICaptureEmailService, CaptureEmailAPI>(r);
            ContainerExtensions.RegisterLazySingleton<IUserPreferencesServices, UserPreferencesAPI>(r);
            ContainerExtensions.RegisterLazySingleton<PwaFeature>(r);
            ContainerExtensions.RegisterLazySingleton<ToolbarFeature>(r);
            ContainerExtensions.RegisterLazySingleton<ToolbarManager>(r);
            ContainerExtensions.RegisterLazySingleton<IStoragePlanProvider, StoragePlansProvider>(r);
            ContainerExtensions.RegisterLazySingleton<NetworkConfigUpdater>(r);
            ContainerExtensions.RegisterLazySingleton<IMetricsMetadataProvider, MetricsMetadataProvider>(r);
            ContainerExtensions.RegisterLazySingleton<IMetricsEventManager, MetricsEventManager>(r);
            ContainerExtensions.RegisterLazySingleton<UpdateSettings>(r);
            ContainerExtensions.RegisterLazySingleton<UpdateMetrics>(r);
            ContainerExtensions.RegisterLazySingleton<UpdateStatesManager>(r);
            _context = Get<AppDataContext>();
            Get<NetworkConfigUpdater>().UpdateGlobalSettingsAsync(true).Wait();
        }

        private static T Get<T>() => Locator.Current.GetService<T>();

        private static PropertyInfo Internal(string name) => typeof(AppDataContext).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic);

        private NetworkConfig Config => (NetworkConfig)Internal("NetworkConfig").GetValue(_context);

        private static CancellationToken Ct => CancellationToken.None;

        private Task<AuthenticationDetails> SignInAsync(string name) => TestSessions.SignIn(_context, name + "-");

        [Fact]
        public async Task SignInWithAStoredSessionRefreshesTheAccessToken()
        {
            var signedIn = await SignInAsync("ann");
            var user = signedIn.UserId;

            var stored = await AuthenticationDetails.Load(user, Get<ISecureStorageService>(), false);
            Assert.False(stored.AreTokensMissing);
            Assert.Equal(signedIn.NabToken, stored.NabToken);
            var session = AtpOAuthClient.CreateSession(Config.Carriers.AtpUrl, user, stored.RefreshToken, stored.DvToken,
                stored.LocationUri, stored, ClientInfo.Instance.DefaultRequestHeaders, Ct);
            Assert.True(await session.ReAuthenticate(stored.RefreshToken, Ct));
            Assert.NotEqual(signedIn.DvToken, session.AuthenticationToken);
        }

        [Fact]
        public async Task PlansLoadAndAPaidPlanAnswersUnpaid()
        {
            await SignInAsync("ben");
            var plans = Get<IStoragePlanProvider>();

            Assert.True(await plans.LoadPlansAsync(Ct));
            Assert.Equal("CLOUD_5GB", plans.CurrentUserPlan.PlanCode);
            Assert.Equal("CLOUD_500GB", plans.GetRecommendedPlan().PlanCode);
            Assert.False(await plans.SetStoragePlanForUserAsync("CLOUD_500GB", Ct));
        }

        [Fact]
        public async Task InviteResendCancelAndRemoveAMember()
        {
            await SignInAsync("cat");
            var invites = Get<IInviteService>();

            Assert.True(await invites.SendInviteAsync(AccountType.Dalradex, "m1@example.org", "M1", Ct));
            Assert.True(await invites.ResendInviteAsync(AccountType.Dalradex, "m1@example.org", "M1", Ct));
            Assert.Equal(1, (await invites.GetInviteSummaryAsync(Ct)).InvitedMembers.Count);
            Assert.True(await invites.CancelInviteAsync(AccountType.Dalradex, "m1@example.org", "M1", Ct));
            Assert.Equal(0, (await invites.GetInviteSummaryAsync(Ct)).InvitedMembers.Count);
            Assert.True(await invites.SendInviteAsync(AccountType.Barnum, "5550100", "Line", Ct));
            Assert.Contains((await invites.GetInviteSummaryAsync(Ct)).AcceptedMembers, m => m.UserId == "5550100");
            Assert.True(await invites.RemoveUserAsync(AccountType.Barnum, "5550100", "Line", Ct));
            Assert.DoesNotContain((await invites.GetInviteSummaryAsync(Ct)).AcceptedMembers, m => m.UserId == "5550100");
        }

        [Fact]
        public async Task PreferencesKeepThisComputersVersion()
        {
            await SignInAsync("ida");
            var preferences = Get<IUserPreferencesServices>();
            preferences.Init();

            var stored = await preferences.GetUserPreferencesAsync(Ct);
            Assert.Empty(stored.Repositories);
            stored.Repositories.Add(new ClientRepository { RepositoryName = "PC1", OS = "WINDOWS", Version = "3.10.0.0" });
            await preferences.UpdateUserPreferencesAsync(stored, Ct);

            Assert.Equal("3.10.0.0", Assert.Single((await preferences.GetUserPreferencesAsync(Ct)).Repositories).Version);
        }

        [Fact]
        public async Task VaultCreatesARepositoryAndAFolder()
        {
            var details = await SignInAsync("fay");
            var session = AtpOAuthClient.CreateSession(Config.Carriers.AtpUrl, details.UserId, details.RefreshToken, details.DvToken,
                details.LocationUri, details, ClientInfo.Instance.DefaultRequestHeaders, Ct);
            var vault = DigitalVaultClient.Create();
            vault.Init(Config.Carriers.ServiceUrl, Config.Config.DvEndpointPrefix, session, ClientInfo.Instance.DefaultRequestHeaders);

            await vault.CreateRepository("PC1", new Dictionary<string, string>(), Ct);
            var folder = await vault.CreateFolder("PC1", null, "Docs", "/", null, Ct);
            Assert.NotNull(folder);
            Assert.Contains(await vault.GetRepositoriesFromServer(Ct), repo => repo.Name == "PC1");
        }

        [Fact]
        public void AnUpdateFromTheLegacyVersionComparesVersionsNotStrings()
        {
            var clientInfo = ClientInfo.Instance;
            clientInfo.LastVersion = "9.9";
#pragma warning disable CS0618
            var launchedAfterUpdate = Get<UpdateStatesManager>().IsLaunchedAfterUpdateFromLegacy();
#pragma warning restore CS0618
            clientInfo.LastVersion = null;

            Assert.Equal(clientInfo.Version > new Version(9, 9), launchedAfterUpdate);
        }
    }
}
