using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net
{
    /// <summary>
    /// Opens the settings database of the signed-in user.
    /// </summary>
    public interface ISettingsDbConnection
    {
        ISettingsDbConnection SetUserId(string userId);

        SettingsDbProvider GetSettingsDbProvider();
    }
}
