/*
 * Declares string encryption and decryption, each taking text and a key.
 */
namespace Welletec.Cloud.Tools
{
    public interface ICryptoProvider
    {
        string Encrypt(string plainText, string key);
        string Decrypt(string plainText, string key);
    }
}
