/*
 * Computes SHA-256 digests as lowercase hex strings. The stream overload registers the work with
 * ThreadsIntenseOperations, so its duration counts in the hashing usage figures, and it logs the
 * file name, length and elapsed time. The byte-array overload is not tracked and returns an empty
 * string for null.
 */
using System.IO;
using System.Security.Cryptography;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class HashingHelper : IHashingHelper, IEnableLogger
{
    public string ComputeHash(Stream stream)
    {
        var idx = ThreadsIntenseOperations.Instance.StartIntenseOperation();
        using (var mySha256 = SHA256.Create())
        {
            var hash = mySha256.ComputeHash(stream);

            // Closes the tracked operation so that its end time limits what it adds to later
            // measurement windows.
            var time = ThreadsIntenseOperations.Instance.FinishIntenseOperation(idx);
            this.Log()
                .Debug(
                    $"File Name {(stream as FileStream)?.Name} Size {stream.Length} Time taken to generate Hash {time.TotalMilliseconds} ");
            // "x2" writes two lowercase hex digits per byte, so the 32-byte digest becomes 64
            // characters.
            return string.Join("", hash.Select(x => x.ToString("x2")));
        }
    }

    public string ComputeHash(byte[] data)
    {
        if (data == null)
            return string.Empty;

        using (var mySha256 = SHA256.Create())
        {
            var hash = mySha256.ComputeHash(data);
            return string.Join("", hash.Select(x => x.ToString("x2")));
        }
    }
}
