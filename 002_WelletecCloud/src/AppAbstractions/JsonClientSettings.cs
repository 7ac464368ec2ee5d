namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Installation-wide client settings as saved in the JSON settings.
    /// </summary>
    public class JsonClientSettings
    {
        public string BackupRepositoryName { get; set; }

        public string BackupRepositoryDisplayName { get; set; }

        public string SharedRepositoryDisplayName { get; set; }

        public string ApplicationGuid { get; set; }

        public bool LaunchOnStartup { get; set; } = true;

        public string BetaFeaturesValue { get; set; }

        public bool ShowInDock { get; set; }

        public string LastVersion { get; set; }
    }
}
