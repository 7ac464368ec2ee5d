namespace Welletec.Cloud.UI.Platform
{
    /// <summary>
    /// Encrypts data so that only this device can decrypt it.
    /// </summary>
    public interface IDeviceProtector
    {
        byte[] Protect(string clearText);

        string Unprotect(byte[] cipherData);
    }
}
