using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Net
{
    /// <summary>The sign-in settings as earlier versions stored them; read once to migrate them.</summary>
    public class AuthenticationSettings
    {
        private readonly ISettings _settings = new CrossSettingsWrapper<AuthenticationSettings>(CrossSettings.Current);

        public string UserId => _settings.GetValueOrDefault(nameof(UserId), defaultValue: (string)null);
        public string RefreshToken => _settings.GetValueOrDefault(nameof(RefreshToken), defaultValue: (string)null);
        public string LocationUri => _settings.GetValueOrDefault(nameof(LocationUri), defaultValue: (string)null);
        public string DalradexUserId => _settings.GetValueOrDefault(nameof(DalradexUserId), defaultValue: (string)null);
        public string DalradexUserType => _settings.GetValueOrDefault(nameof(DalradexUserType), defaultValue: (string)null);
        public string NabToken => _settings.GetValueOrDefault(nameof(NabToken), defaultValue: (string)null);
        public string DvToken => _settings.GetValueOrDefault(nameof(DvToken), defaultValue: (string)null);
        public int LineOfBusiness => _settings.GetValueOrDefault(nameof(LineOfBusiness), defaultValue: 0);
        public string PlanCode => _settings.GetValueOrDefault(nameof(PlanCode), defaultValue: (string)null);
        public bool InstructionalContentShown => _settings.GetValueOrDefault(nameof(InstructionalContentShown), defaultValue: false);
    }
}
