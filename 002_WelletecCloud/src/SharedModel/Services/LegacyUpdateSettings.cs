/*
 * Persists update bookkeeping as separate key/value entries through a settings wrapper. Each
 * property getter reads its own key with a default, and each setter writes the value back at once,
 * so the class caches no state. The wrapper is created with the name of UpdateSettings rather than
 * this class's own name. Enum and Version values are stored as strings and parsed back on every
 * read. The constructor stamps an installation date when none is stored.
 */
using Plugin.Settings.Abstractions;
using Welletec.CrossCutting;
using System;
using System.Globalization;

namespace Welletec.Cloud.SharedModel.Services;

    public class LegacyUpdateSettings
    {
        private readonly ISettings _settings = new CrossSettingsWrapper<LegacyUpdateSettings>(Plugin.Settings.CrossSettings.Current, nameof(UpdateSettings));

        /// <summary>
        /// For All new client installation, the installationDate is set to UTC now
        /// To maintain the original datetime and only change it for new instances
        /// </summary>
        public LegacyUpdateSettings()
        {
            // Only a missing or whitespace value is replaced, so an installation date stored
            // earlier survives every later construction.
            if (string.IsNullOrWhiteSpace(InstallationDate))
            {
                // Written with the invariant culture so the stored text does not depend on the
                // user's regional format.
                InstallationDate = DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// This setting tells whether to silently update the client application to a later version or notify 
        /// the user and ask if the app can be updated
        /// </summary>
        public bool IsSilentAutoUpdateEnabled
        {
            get { return _settings.GetValueOrDefault(nameof(IsSilentAutoUpdateEnabled), defaultValue: default(bool)); }
            set { _settings.AddOrUpdateValue(nameof(IsSilentAutoUpdateEnabled), value); }
        }

        public Abstractions.UpdateStates UpdateState
        {
            // Stored as the enum member name; with nothing stored, the default text "None" parses
            // to UpdateStates.None, and Enum.Parse throws if the stored text names no member.
            get { return (Abstractions.UpdateStates)Enum.Parse(typeof(Abstractions.UpdateStates), _settings.GetValueOrDefault(nameof(UpdateState), Abstractions.UpdateStates.None.ToString())); }
            set { _settings.AddOrUpdateValue(nameof(UpdateState), value.ToString()); }
        }

        public string UpdateOrigin
        {
            get { return _settings.GetValueOrDefault(nameof(UpdateOrigin), defaultValue: string.Empty); }
            set { _settings.AddOrUpdateValue(nameof(UpdateOrigin), value); }
        }

        public Version UpdateToVersion
        {
            get { return new Version(_settings.GetValueOrDefault(nameof(UpdateToVersion), defaultValue: "0.0.0.0")); }
            set { _settings.AddOrUpdateValue(nameof(UpdateToVersion), value.ToString()); }
        }

        public Version UpdateFromVersion
        {
            get { return new Version(_settings.GetValueOrDefault(nameof(UpdateFromVersion), defaultValue: "0.0.0.0")); }
            set { _settings.AddOrUpdateValue(nameof(UpdateFromVersion), value.ToString()); }
        }

        public string InstallationDate
        {
            get { return _settings.GetValueOrDefault(nameof(InstallationDate), defaultValue: string.Empty); }
            set { _settings.AddOrUpdateValue(nameof(InstallationDate), value); }
        }

        public int ManualUpdatesAttempts
        {
            get { return _settings.GetValueOrDefault(nameof(ManualUpdatesAttempts), defaultValue: 0); }
            set { _settings.AddOrUpdateValue(nameof(ManualUpdatesAttempts), value); }
        }

        public int BeginUpdateAttempts
        {
            get { return _settings.GetValueOrDefault(nameof(BeginUpdateAttempts), defaultValue: 0); }
            set { _settings.AddOrUpdateValue(nameof(BeginUpdateAttempts), value); }
        }

        public bool NeedToPerformDbUpdate
        {
            // Defaults to true when nothing is stored; the private setter means only this class
            // can write it.
            get { return _settings.GetValueOrDefault(nameof(NeedToPerformDbUpdate), defaultValue: true); }
            private set { _settings.AddOrUpdateValue(nameof(NeedToPerformDbUpdate), value); }
        }

        public bool NeedToUpdateUsePreferences
        {
            get { return _settings.GetValueOrDefault(nameof(NeedToUpdateUsePreferences), defaultValue: true); }
            private set { _settings.AddOrUpdateValue(nameof(NeedToUpdateUsePreferences), value); }
        }

        [Obsolete("Remove this in 22.7")]
        public bool NeedToShowUpdateCard
        {
            get { return _settings.GetValueOrDefault(nameof(NeedToShowUpdateCard), defaultValue: false); }
            private set { _settings.AddOrUpdateValue(nameof(NeedToShowUpdateCard), value); }
        }

        public bool NeedToPublishUpdateResult
        {
            get { return _settings.GetValueOrDefault(nameof(NeedToPublishUpdateResult), defaultValue: false); }
            set { _settings.AddOrUpdateValue(nameof(NeedToPublishUpdateResult), value); }
        }

        public bool IsUpdateSuccessful
        {
            get { return _settings.GetValueOrDefault(nameof(IsUpdateSuccessful), defaultValue: false); }
            set { _settings.AddOrUpdateValue(nameof(IsUpdateSuccessful), value); }
        }
    }
