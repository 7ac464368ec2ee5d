using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Installation-wide client settings as kept in the legacy settings store.
    /// </summary>
    public class LegacyClientSettings
    {
        private readonly ISettings _settings = new CrossSettingsWrapper<LegacyClientSettings>(CrossSettings.Current);

        public string BackupRepositoryName => _settings.GetValueOrDefault(nameof(BackupRepositoryName), string.Empty);

        public string BackupRepositoryDisplayName => _settings.GetValueOrDefault(nameof(BackupRepositoryDisplayName), string.Empty);

        public string SharedRepositoryDisplayName => _settings.GetValueOrDefault(nameof(SharedRepositoryDisplayName), string.Empty);

        public string ApplicationGuid => _settings.GetValueOrDefault(nameof(ApplicationGuid), string.Empty);

        public bool LaunchOnStartup => _settings.GetValueOrDefault(nameof(LaunchOnStartup), false);

        public string BetaFeaturesValue => _settings.GetValueOrDefault(nameof(BetaFeaturesValue), string.Empty);

        public bool ShowInDock => _settings.GetValueOrDefault(nameof(ShowInDock), false);

        public string LastVersion => _settings.GetValueOrDefault(nameof(LastVersion), string.Empty);
    }
}
