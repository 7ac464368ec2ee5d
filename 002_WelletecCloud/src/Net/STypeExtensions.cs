namespace Welletec.Cloud.Net
{
    public static class STypeExtensions
    {
        /// <summary>Name under which the secret is stored.</summary>
        public static string ToValue(this SecureStorageType secureStorageType) => secureStorageType switch
        {
            SecureStorageType.V8RefreshToken => "DalradexCloud.RefreshToken",
            SecureStorageType.V8DVToken => "DalradexCloud.DvToken",
            SecureStorageType.V8NabToken => "DalradexCloud.NabToken",
            _ => throw new ArgumentOutOfRangeException(nameof(secureStorageType))
        };
    }
}
