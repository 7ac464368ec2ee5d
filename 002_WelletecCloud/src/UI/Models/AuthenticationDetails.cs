using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Net;
using Welletec.Cloud.Tools;
using Splat;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Who is signed in and with which tokens. The details are kept in the user's login record of
    /// the settings database; the tokens are kept in secure storage.
    /// </summary>
    public class AuthenticationDetails : IEnableLogger
    {
        private readonly ISecureStorageService _secureStorageService;
        private TaskCompletionSource<AuthenticationCompleteResult> _authenticationComplete =
            new TaskCompletionSource<AuthenticationCompleteResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        private AuthenticationDetails(ISecureStorageService secureStorageService)
        {
            _secureStorageService = secureStorageService;
        }

        /// <summary>
        /// How the sign-in screen ended.
        /// </summary>
        public enum AuthenticationCompleteResult
        {
            Success,
            UnrecoverableFailure
        }

        public JsonLISettings JsonLiSettings { get; set; }

        public string UserId { get; set; }

        public string DalradexUserId { get; set; }

        public string DalradexUserType { get; set; }

        public DalradexLOB LineOfBusiness { get; set; }

        public string RefreshToken { get; set; }

        public string DvToken { get; set; }

        public string NabToken { get; set; }

        public string LocationUri { get; set; }

        public string PlanCode { get; set; }

        public bool KeepMeLoggedIn { get; set; }

        public bool InstructionalContentShown { get; set; }

        public string TermsAndConditionsDate { get; set; }

        public string TermsAndConditionsVersionFromServer { get; set; }

        public int ErrorStatus { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// No login record was found for the user when the details were loaded.
        /// </summary>
        public bool IsFirstAuthentication { get; private set; } = true;

        public bool AreTokensMissing =>
            string.IsNullOrEmpty(RefreshToken) || string.IsNullOrEmpty(DvToken) || string.IsNullOrEmpty(NabToken);

        public bool RequiresLogin => string.IsNullOrEmpty(UserId) || string.IsNullOrEmpty(RefreshToken);

        public bool IsWirelineUser => LineOfBusiness == DalradexLOB.Wireline;

        public bool IsOttUser => !string.IsNullOrEmpty(PlanCode) && PlanCode.ToUpperInvariant().Contains("OTT");

        /// <summary>
        /// SHA-256 of the user id, as hex; metrics carry this instead of the id.
        /// </summary>
        public string HashedUserId
        {
            get
            {
                if (string.IsNullOrEmpty(UserId))
                {
                    return string.Empty;
                }

                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(UserId));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static AuthenticationDetails Empty(ISecureStorageService secureStorageService)
        {
            return new AuthenticationDetails(secureStorageService);
        }

        /// <summary>
        /// Loads the login record of the user, with the tokens from secure storage.
        /// </summary>
        public static async Task<AuthenticationDetails> Load(string userId, ISecureStorageService secureStorageService, bool isUpdateRefreshNabTokensNeeded)
        {
            var details = new AuthenticationDetails(secureStorageService);
            var record = await LoadRecord(userId).ConfigureAwait(false);
            details.Apply(record);
            if (record != null)
            {
                details.RefreshToken = secureStorageService.Load(SecureStorageType.V8RefreshToken) ?? record.RefreshToken;
                details.DvToken = secureStorageService.Load(SecureStorageType.V8DVToken) ?? record.DvToken;
                details.NabToken = secureStorageService.Load(SecureStorageType.V8NabToken) ?? record.NabToken;
            }

            details.Log().Info($"Authentication details loaded, first authentication: {details.IsFirstAuthentication}, refresh of NAB tokens needed: {isUpdateRefreshNabTokensNeeded}");
            return details;
        }

        /// <summary>
        /// Loads the login record of a user whose tokens are still kept, encrypted with the user id,
        /// in the record itself (before the move to secure storage).
        /// </summary>
        public static async Task<AuthenticationDetails> Load(string userId, ICryptoProvider cryptoProvider, bool isUpdateRefreshNabTokensNeeded)
        {
            var details = new AuthenticationDetails(Locator.Current.GetService<ISecureStorageService>());
            var record = await LoadRecord(userId).ConfigureAwait(false);
            details.Apply(record);
            if (record != null)
            {
                details.RefreshToken = Decrypt(cryptoProvider, record.RefreshToken, userId);
                details.DvToken = Decrypt(cryptoProvider, record.DvToken, userId);
                details.NabToken = Decrypt(cryptoProvider, record.NabToken, userId);
            }

            details.Log().Info($"Authentication details loaded from settings, refresh of NAB tokens needed: {isUpdateRefreshNabTokensNeeded}");
            return details;
        }

        public Task<AuthenticationCompleteResult> GetAuthenticationCompleteAwaiter(CancellationToken cancellationToken)
        {
            var completion = _authenticationComplete;
            cancellationToken.Register(() => completion.TrySetResult(AuthenticationCompleteResult.UnrecoverableFailure));
            return completion.Task;
        }

        public void SetAuthenticationComplete(AuthenticationCompleteResult result)
        {
            _authenticationComplete.TrySetResult(result);
        }

        public void Update(NabTokens tokens)
        {
            NabToken = tokens.NabToken;
            DvToken = tokens.DvToken;
            RefreshToken = tokens.RefreshToken;
            LocationUri = tokens.LocationUri;
            Store();
        }

        public void Update(IAuthenticatedSession session)
        {
            if (!string.IsNullOrEmpty(session.RefreshToken))
            {
                RefreshToken = session.RefreshToken;
            }

            if (!string.IsNullOrEmpty(session.LocationUri))
            {
                LocationUri = session.LocationUri;
            }
        }

        public void UpdatePlanCode(string planCode)
        {
            PlanCode = planCode;
            Store();
        }

        /// <summary>
        /// Writes the details to the login record, the tokens to secure storage and the user as the one signed in,
        /// where the next start looks for them.
        /// </summary>
        public void Store()
        {
            // Read once: a sign-out or quit may reset the details while they are stored.
            if (UserId is not { Length: > 0 } userId)
            {
                return;
            }

            SaveTokens();
            SaveRecord();
            JsonSettingsManager.SaveSettings(JsonLiSettings = new JsonLISettings { UserId = userId });
            IsFirstAuthentication = false;
        }

        /// <summary>
        /// Rewrites the login record without tokens, once they have been moved to secure storage.
        /// </summary>
        public void ResetTokenForSettings()
        {
            SaveRecord();
        }

        /// <summary>
        /// Writes the refresh and NAB tokens again, after an update that changed how they are kept.
        /// </summary>
        public void UpdateRefreshNabTokensToSettings()
        {
            _secureStorageService?.Save(RefreshToken, SecureStorageType.V8RefreshToken);
            _secureStorageService?.Save(NabToken, SecureStorageType.V8NabToken);
        }

        /// <summary>
        /// Drops the tokens, here and in secure storage; the user must sign in again.
        /// </summary>
        public void Logout()
        {
            RefreshToken = null;
            DvToken = null;
            NabToken = null;
            KeepMeLoggedIn = false;
            _secureStorageService?.Clear();
            SaveRecord();
            _authenticationComplete = new TaskCompletionSource<AuthenticationCompleteResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// Forgets everything held in memory, for a new sign-in.
        /// </summary>
        public void Reset()
        {
            UserId = null;
            DalradexUserId = null;
            DalradexUserType = null;
            LineOfBusiness = default;
            RefreshToken = null;
            DvToken = null;
            NabToken = null;
            LocationUri = null;
            PlanCode = null;
            KeepMeLoggedIn = false;
            ErrorStatus = 0;
            ErrorMessage = null;
            IsFirstAuthentication = true;
            _authenticationComplete = new TaskCompletionSource<AuthenticationCompleteResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static async Task<LoginRecord> LoadRecord(string userId)
        {
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            var connection = Locator.Current.GetService<ISettingsDbConnection>();
            var records = await connection.SetUserId(userId).GetSettingsDbProvider().LoginSettings.QueryAll(r => r.UserId == userId).ConfigureAwait(false);
            return records.FirstOrDefault();
        }

        private static string Decrypt(ICryptoProvider cryptoProvider, string value, string key)
        {
            return string.IsNullOrEmpty(value) ? value : cryptoProvider.Decrypt(value, key);
        }

        private void Apply(LoginRecord record)
        {
            if (record == null)
            {
                return;
            }

            UserId = record.UserId;
            LocationUri = record.LocationUri;
            DalradexUserId = record.DalradexUserId;
            DalradexUserType = record.DalradexUserType;
            LineOfBusiness = (DalradexLOB)record.LineOfBusiness;
            PlanCode = record.PlanCode;
            InstructionalContentShown = record.InstructionalContentShown;
            KeepMeLoggedIn = record.KeepMeLoggedIn;
            IsFirstAuthentication = false;
        }

        private void SaveTokens()
        {
            _secureStorageService?.Save(RefreshToken, SecureStorageType.V8RefreshToken);
            _secureStorageService?.Save(DvToken, SecureStorageType.V8DVToken);
            _secureStorageService?.Save(NabToken, SecureStorageType.V8NabToken);
        }

        private void SaveRecord()
        {
            if (string.IsNullOrEmpty(UserId))
            {
                return;
            }

            try
            {
                var record = new LoginRecord
                {
                    UserId = UserId,
                    LocationUri = LocationUri,
                    DalradexUserId = DalradexUserId,
                    DalradexUserType = DalradexUserType,
                    LineOfBusiness = (int)LineOfBusiness,
                    PlanCode = PlanCode,
                    InstructionalContentShown = InstructionalContentShown,
                    KeepMeLoggedIn = KeepMeLoggedIn,
                };
                var connection = Locator.Current.GetService<ISettingsDbConnection>();
                connection.SetUserId(UserId).GetSettingsDbProvider().LoginSettings.AddOrUpdate(record).Wait();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failure storing the login record.");
            }
        }
    }
}
