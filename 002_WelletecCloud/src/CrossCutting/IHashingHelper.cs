using System.IO;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// Computes content hashes as lowercase hex text.
    /// </summary>
    public interface IHashingHelper
    {
        string ComputeHash(Stream stream);

        string ComputeHash(byte[] data);
    }
}
