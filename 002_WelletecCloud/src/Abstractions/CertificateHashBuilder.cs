using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Builds the base64 pin of a certificate's public key (SubjectPublicKeyInfo).</summary>
    public static class CertificateHashBuilder
    {
        public static string BuildHashForPublicKey(HashAlgorithm algorithm, X509Certificate2 certificate)
        {
            using (algorithm)
            {
                var spki = certificate.PublicKey.ExportSubjectPublicKeyInfo();
                return Convert.ToBase64String(algorithm.ComputeHash(spki));
            }
        }
    }
}
