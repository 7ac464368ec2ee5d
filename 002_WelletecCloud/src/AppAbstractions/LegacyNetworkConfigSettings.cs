using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Network configuration as kept in the legacy settings store, one store per configuration type.
    /// </summary>
    public class LegacyNetworkConfigSettings
    {
        private readonly ISettings _settings;

        public LegacyNetworkConfigSettings(NetworkConfigSettingsType type)
        {
            _settings = new CrossSettingsWrapper<LegacyNetworkConfigSettings>(CrossSettings.Current, $"NetworkConfigSettings{type}");
        }

        public string ConfigVersion
        {
            get { return _settings.GetValueOrDefault(nameof(ConfigVersion), string.Empty); }
        }

        public string ClientVersion
        {
            get { return _settings.GetValueOrDefault(nameof(ClientVersion), string.Empty); }
        }

        public string SncUrl
        {
            get { return _settings.GetValueOrDefault(nameof(SncUrl), string.Empty); }
        }

        public string CachedSncUrl
        {
            get { return _settings.GetValueOrDefault(nameof(CachedSncUrl), string.Empty); }
        }

        public string ConfigUrl
        {
            get { return _settings.GetValueOrDefault(nameof(ConfigUrl), string.Empty); }
        }

        public string UpdateUrl
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateUrl), string.Empty); }
        }

        public string LicenseUrl
        {
            get { return _settings.GetValueOrDefault(nameof(LicenseUrl), string.Empty); }
        }

        public string HelpUrl
        {
            get { return _settings.GetValueOrDefault(nameof(HelpUrl), string.Empty); }
        }

        public string SupportUrl
        {
            get { return _settings.GetValueOrDefault(nameof(SupportUrl), string.Empty); }
        }

        public string UpgradeUrl
        {
            get { return _settings.GetValueOrDefault(nameof(UpgradeUrl), string.Empty); }
        }

        public string SignatureUrl
        {
            get { return _settings.GetValueOrDefault(nameof(SignatureUrl), string.Empty); }
        }

        public string CarriersUrl
        {
            get { return _settings.GetValueOrDefault(nameof(CarriersUrl), string.Empty); }
        }

        public long MaxUploadSize
        {
            get { return _settings.GetValueOrDefault(nameof(MaxUploadSize), 0L); }
        }

        public long MaxResumableDownloadSizeBytes
        {
            get { return _settings.GetValueOrDefault(nameof(MaxResumableDownloadSizeBytes), 0L); }
        }

        public string DefaultRepositoryName
        {
            get { return _settings.GetValueOrDefault(nameof(DefaultRepositoryName), string.Empty); }
        }

        public string AtpUrl
        {
            get { return _settings.GetValueOrDefault(nameof(AtpUrl), string.Empty); }
        }

        public string NabUrl
        {
            get { return _settings.GetValueOrDefault(nameof(NabUrl), string.Empty); }
        }

        public string GrantType
        {
            get { return _settings.GetValueOrDefault(nameof(GrantType), string.Empty); }
        }

        public string ServiceUrl
        {
            get { return _settings.GetValueOrDefault(nameof(ServiceUrl), string.Empty); }
        }

        public string LicenseDate
        {
            get { return _settings.GetValueOrDefault(nameof(LicenseDate), string.Empty); }
        }

        public string SsoLoginUrl
        {
            get { return _settings.GetValueOrDefault(nameof(SsoLoginUrl), string.Empty); }
        }

        public string SsoRedirectUrl
        {
            get { return _settings.GetValueOrDefault(nameof(SsoRedirectUrl), string.Empty); }
        }

        public string WebPageUrl
        {
            get { return _settings.GetValueOrDefault(nameof(WebPageUrl), string.Empty); }
        }

        public bool SamlEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(SamlEnabled), false); }
        }

        public string SamlLoginUrlPath
        {
            get { return _settings.GetValueOrDefault(nameof(SamlLoginUrlPath), string.Empty); }
        }

        public string SamlResponseUrlPath
        {
            get { return _settings.GetValueOrDefault(nameof(SamlResponseUrlPath), string.Empty); }
        }

        public string KeyPinningStore
        {
            get { return _settings.GetValueOrDefault(nameof(KeyPinningStore), string.Empty); }
        }

        public string ExtendedUrlsStore
        {
            get { return _settings.GetValueOrDefault(nameof(ExtendedUrlsStore), string.Empty); }
        }

        public string DvEndpointPrefix
        {
            get { return _settings.GetValueOrDefault(nameof(DvEndpointPrefix), string.Empty); }
        }

        public string WebEndpointPrefix
        {
            get { return _settings.GetValueOrDefault(nameof(WebEndpointPrefix), string.Empty); }
        }

        public int UpdateCheckPeriodMinutes
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateCheckPeriodMinutes), 0); }
        }

        public bool OttEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(OttEnabled), false); }
        }

        public string OttRegistrationUrl
        {
            get { return _settings.GetValueOrDefault(nameof(OttRegistrationUrl), string.Empty); }
        }

        public string OttRegistrationUrlPath
        {
            get { return _settings.GetValueOrDefault(nameof(OttRegistrationUrlPath), string.Empty); }
        }

        public string UpdateLocation
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateLocation), string.Empty); }
        }

        public string UpdateVersion
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateVersion), string.Empty); }
        }

        public string UpdateLatestMandatoryVersion
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateLatestMandatoryVersion), string.Empty); }
        }

        public bool UpdateIsMandatory
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateIsMandatory), false); }
        }

        public string PrivacyPolicyUrl
        {
            get { return _settings.GetValueOrDefault(nameof(PrivacyPolicyUrl), string.Empty); }
        }

        public string CaliforniaPrivacyURL
        {
            get { return _settings.GetValueOrDefault(nameof(CaliforniaPrivacyURL), string.Empty); }
        }

        public string TermsAndConditionUrl
        {
            get { return _settings.GetValueOrDefault(nameof(TermsAndConditionUrl), string.Empty); }
        }

        public string FaqUrl
        {
            get { return _settings.GetValueOrDefault(nameof(FaqUrl), string.Empty); }
        }

        public bool EnableUserManagement
        {
            get { return _settings.GetValueOrDefault(nameof(EnableUserManagement), false); }
        }

        public string ApmUrl
        {
            get { return _settings.GetValueOrDefault(nameof(ApmUrl), string.Empty); }
        }

        public string StagingApmUrl
        {
            get { return _settings.GetValueOrDefault(nameof(StagingApmUrl), string.Empty); }
        }

        public string ApmAuthToken
        {
            get { return _settings.GetValueOrDefault(nameof(ApmAuthToken), string.Empty); }
        }

        public string StagingApmAuthToken
        {
            get { return _settings.GetValueOrDefault(nameof(StagingApmAuthToken), string.Empty); }
        }

        public string ApmKey
        {
            get { return _settings.GetValueOrDefault(nameof(ApmKey), string.Empty); }
        }

        public string AccountOnlineUrl
        {
            get { return _settings.GetValueOrDefault(nameof(AccountOnlineUrl), string.Empty); }
        }

        public string PelneVioWebPageUrl
        {
            get { return _settings.GetValueOrDefault(nameof(PelneVioWebPageUrl), string.Empty); }
        }

        public string LearnMoreUrl
        {
            get { return _settings.GetValueOrDefault(nameof(LearnMoreUrl), string.Empty); }
        }

        public string RegisterAccountUrl
        {
            get { return _settings.GetValueOrDefault(nameof(RegisterAccountUrl), string.Empty); }
        }

        public string CreateAccountUrl
        {
            get { return _settings.GetValueOrDefault(nameof(CreateAccountUrl), string.Empty); }
        }

        public string HelpFrequently1
        {
            get { return _settings.GetValueOrDefault(nameof(HelpFrequently1), string.Empty); }
        }

        public string HelpFrequently2
        {
            get { return _settings.GetValueOrDefault(nameof(HelpFrequently2), string.Empty); }
        }

        public string HelpFrequently3
        {
            get { return _settings.GetValueOrDefault(nameof(HelpFrequently3), string.Empty); }
        }

        public string HelpHowTo1
        {
            get { return _settings.GetValueOrDefault(nameof(HelpHowTo1), string.Empty); }
        }

        public string HelpHowTo2
        {
            get { return _settings.GetValueOrDefault(nameof(HelpHowTo2), string.Empty); }
        }

        public string HelpHowTo3
        {
            get { return _settings.GetValueOrDefault(nameof(HelpHowTo3), string.Empty); }
        }

        public string HelpHowTo4
        {
            get { return _settings.GetValueOrDefault(nameof(HelpHowTo4), string.Empty); }
        }

        public string HelpHowTo5
        {
            get { return _settings.GetValueOrDefault(nameof(HelpHowTo5), string.Empty); }
        }

        public string HelpEmail
        {
            get { return _settings.GetValueOrDefault(nameof(HelpEmail), string.Empty); }
        }

        public bool DisableMetricsHeartBeats
        {
            get { return _settings.GetValueOrDefault(nameof(DisableMetricsHeartBeats), false); }
        }

        public long DailyUploadWarningLimit
        {
            get { return _settings.GetValueOrDefault(nameof(DailyUploadWarningLimit), 0L); }
        }

        public long DailyUploadLimit
        {
            get { return _settings.GetValueOrDefault(nameof(DailyUploadLimit), 0L); }
        }

        public long DailyUploadLimitAfterMonthlyLimit
        {
            get { return _settings.GetValueOrDefault(nameof(DailyUploadLimitAfterMonthlyLimit), 0L); }
        }

        public long DailyUploadWarningLimitAfterMonthlyLimit
        {
            get { return _settings.GetValueOrDefault(nameof(DailyUploadWarningLimitAfterMonthlyLimit), 0L); }
        }

        public long MonthlyUploadWarningLimit
        {
            get { return _settings.GetValueOrDefault(nameof(MonthlyUploadWarningLimit), 0L); }
        }

        public long MonthlyUploadLimit
        {
            get { return _settings.GetValueOrDefault(nameof(MonthlyUploadLimit), 0L); }
        }

        public string CustomerCareContactNumber
        {
            get { return _settings.GetValueOrDefault(nameof(CustomerCareContactNumber), string.Empty); }
        }

        public int MaxRetriesOnRequestEntityTooLarge
        {
            get { return _settings.GetValueOrDefault(nameof(MaxRetriesOnRequestEntityTooLarge), 0); }
        }

        public string ProjectionLearnMoreURL
        {
            get { return _settings.GetValueOrDefault(nameof(ProjectionLearnMoreURL), string.Empty); }
        }

        public string AuthMode
        {
            get { return _settings.GetValueOrDefault(nameof(AuthMode), string.Empty); }
        }

        public string OAuthLoginUrl
        {
            get { return _settings.GetValueOrDefault(nameof(OAuthLoginUrl), string.Empty); }
        }

        public string OAuthResponseUrl
        {
            get { return _settings.GetValueOrDefault(nameof(OAuthResponseUrl), string.Empty); }
        }

        public string QrLoginUrl
        {
            get { return _settings.GetValueOrDefault(nameof(QrLoginUrl), string.Empty); }
        }

        public string MicrositeLoginUrl
        {
            get { return _settings.GetValueOrDefault(nameof(MicrositeLoginUrl), string.Empty); }
        }

        public bool ReleaseNotesEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(ReleaseNotesEnabled), false); }
        }

        public string ReleaseNotesURL
        {
            get { return _settings.GetValueOrDefault(nameof(ReleaseNotesURL), string.Empty); }
        }

        public int FileListRefreshTime
        {
            get { return _settings.GetValueOrDefault(nameof(FileListRefreshTime), 0); }
        }

        public int FileListMaxCount
        {
            get { return _settings.GetValueOrDefault(nameof(FileListMaxCount), 0); }
        }

        public bool IsPwaEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(IsPwaEnabled), false); }
        }

        public string PwaUrl
        {
            get { return _settings.GetValueOrDefault(nameof(PwaUrl), string.Empty); }
        }

        public int FeedBackResetDays
        {
            get { return _settings.GetValueOrDefault(nameof(FeedBackResetDays), 0); }
        }

        public bool IsNewToolbarEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(IsNewToolbarEnabled), false); }
        }

        public string DownloadFilesUrl
        {
            get { return _settings.GetValueOrDefault(nameof(DownloadFilesUrl), string.Empty); }
        }

        public bool IsBacktrackEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(IsBacktrackEnabled), false); }
        }

        public string BacktrackRestoreURL
        {
            get { return _settings.GetValueOrDefault(nameof(BacktrackRestoreURL), string.Empty); }
        }

        public string BacktrackRecoverURL
        {
            get { return _settings.GetValueOrDefault(nameof(BacktrackRecoverURL), string.Empty); }
        }

        public string GotoMyDalradexURL
        {
            get { return _settings.GetValueOrDefault(nameof(GotoMyDalradexURL), string.Empty); }
        }
    }
}
