namespace Welletec.Cloud.UI.Platform
{
    /// <summary>
    /// Named binary secrets kept by the operating system's credential store.
    /// </summary>
    public interface ICredentialStore
    {
        byte[] Read(string targetName);

        void Write(string targetName, byte[] data);

        void Delete(string targetName);
    }
}
