namespace Welletec.Cloud.Net
{
    /// <summary>Secrets kept in the platform's secure store.</summary>
    public enum SecureStorageType
    {
        V8RefreshToken,
        V8DVToken,
        V8NabToken
    }
}
