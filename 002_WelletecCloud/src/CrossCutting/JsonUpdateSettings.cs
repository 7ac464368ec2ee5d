namespace Welletec.CrossCutting
{
    /// <summary>
    /// Update state and counters as saved in the JSON settings; versions and state are kept as text.
    /// </summary>
    public class JsonUpdateSettings
    {
        public bool IsSilentAutoUpdateEnabled { get; set; }

        public string UpdateState { get; set; } = "None";

        public string UpdateOrigin { get; set; } = string.Empty;

        public string UpdateToVersion { get; set; } = "0.0.0.0";

        public string UpdateFromVersion { get; set; } = "0.0.0.0";

        public string InstallationDate { get; set; }

        public int ManualUpdatesAttempts { get; set; }

        public int BeginUpdateAttempts { get; set; }

        public bool NeedToPerformDbUpdate { get; set; }

        public bool NeedToUpdateUsePreferences { get; set; }

        public bool NeedToPublishUpdateResult { get; set; }

        public bool IsUpdateSuccessful { get; set; }

        public bool NeedToShowUpdateCard { get; set; }

        public string UpdateCancelledVersion { get; set; } = string.Empty;

        public string UpdateCancelledDate { get; set; }

        public string NewUpdateAvailableDate { get; set; }
    }
}
