namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Network configuration (service URLs, limits, feature switches) as saved in the JSON settings.
    /// </summary>
    public abstract class JsonBaseNCSettings
    {
        public string ConfigVersion { get; set; }

        public string ClientVersion { get; set; }

        public string SncUrl { get; set; }

        public string CachedSncUrl { get; set; }

        public string ConfigUrl { get; set; }

        public string UpdateUrl { get; set; }

        public string LicenseUrl { get; set; }

        public string HelpUrl { get; set; }

        public string SupportUrl { get; set; }

        public string UpgradeUrl { get; set; }

        public string SignatureUrl { get; set; }

        public string CarriersUrl { get; set; }

        public long MaxUploadSize { get; set; }

        public long MaxResumableDownloadSizeBytes { get; set; }

        public string DefaultRepositoryName { get; set; }

        public string AtpUrl { get; set; }

        public string NabUrl { get; set; }

        public string GrantType { get; set; }

        public string ServiceUrl { get; set; }

        public string LicenseDate { get; set; }

        public string SsoLoginUrl { get; set; }

        public string SsoRedirectUrl { get; set; }

        public string WebPageUrl { get; set; }

        public bool SamlEnabled { get; set; }

        public string SamlLoginUrlPath { get; set; }

        public string SamlResponseUrlPath { get; set; }

        public string KeyPinningStore { get; set; }

        public string ExtendedUrlsStore { get; set; }

        public string DvEndpointPrefix { get; set; }

        public string WebEndpointPrefix { get; set; }

        public int UpdateCheckPeriodMinutes { get; set; }

        public bool OttEnabled { get; set; }

        public string OttRegistrationUrl { get; set; }

        public string OttRegistrationUrlPath { get; set; }

        public string UpdateLocation { get; set; }

        public string UpdateVersion { get; set; }

        public string UpdateLatestMandatoryVersion { get; set; }

        public bool UpdateIsMandatory { get; set; }

        public string PrivacyPolicyUrl { get; set; }

        public string CaliforniaPrivacyURL { get; set; }

        public string TermsAndConditionUrl { get; set; }

        public string FaqUrl { get; set; }

        public bool EnableUserManagement { get; set; }

        public string ApmUrl { get; set; }

        public string StagingApmUrl { get; set; }

        public string ApmAuthToken { get; set; }

        public string StagingApmAuthToken { get; set; }

        public string ApmKey { get; set; }

        public string AccountOnlineUrl { get; set; }

        public string PelneVioWebPageUrl { get; set; }

        public string LearnMoreUrl { get; set; }

        public string RegisterAccountUrl { get; set; }

        public string CreateAccountUrl { get; set; }

        public string HelpFrequently1 { get; set; }

        public string HelpFrequently2 { get; set; }

        public string HelpFrequently3 { get; set; }

        public string HelpHowTo1 { get; set; }

        public string HelpHowTo2 { get; set; }

        public string HelpHowTo3 { get; set; }

        public string HelpHowTo4 { get; set; }

        public string HelpHowTo5 { get; set; }

        public string HelpEmail { get; set; }

        public bool DisableMetricsHeartBeats { get; set; }

        public long DailyUploadWarningLimit { get; set; }

        public long DailyUploadLimit { get; set; }

        public long DailyUploadLimitAfterMonthlyLimit { get; set; }

        public long DailyUploadWarningLimitAfterMonthlyLimit { get; set; }

        public long MonthlyUploadWarningLimit { get; set; }

        public long MonthlyUploadLimit { get; set; }

        public string CustomerCareContactNumber { get; set; }

        public int MaxRetriesOnRequestEntityTooLarge { get; set; }

        public string ProjectionLearnMoreURL { get; set; }

        public string AuthMode { get; set; }

        public string OAuthLoginUrl { get; set; }

        public string OAuthResponseUrl { get; set; }

        public string QrLoginUrl { get; set; }

        public string MicrositeLoginUrl { get; set; }

        public bool ReleaseNotesEnabled { get; set; }

        public string ReleaseNotesURL { get; set; }

        public int FileListRefreshTime { get; set; }

        public int FileListMaxCount { get; set; }

        public bool IsPwaEnabled { get; set; }

        public string PwaUrl { get; set; }

        public int FeedBackResetDays { get; set; }

        public bool IsNewToolbarEnabled { get; set; }

        public string DownloadFilesUrl { get; set; }

        public bool IsBacktrackEnabled { get; set; }

        public string BacktrackRestoreURL { get; set; }

        public string BacktrackRecoverURL { get; set; }

        public string GotoMyDalradexURL { get; set; }
    }
}
