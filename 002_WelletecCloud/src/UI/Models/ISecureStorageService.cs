using Welletec.Cloud.Net;

namespace Welletec.Cloud.UI.Models
{
    /// <summary>
    /// Keeps the sign-in tokens protected on this device.
    /// </summary>
    public interface ISecureStorageService
    {
        string Load(SecureStorageType secureStorageType);

        void Save(string plainText, SecureStorageType secureStorageType);

        void Clear();

        void MigrateSettingsToVault(string refreshToken, string dvToken, string nabToken);
    }
}
