using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Versions of the terms and conditions: the latest one published and the one the user accepted.
    /// </summary>
    public interface ITermsAndConditions
    {
        Task<string> GetLatestTermsAndConditionsVersion(string termsAndConditionUrl, CancellationToken cancellationToken);

        Task<string> GetPreviouslyAcceptedTermsAndConditionsVersion(string termsAndConditionUrl, CancellationToken cancellationToken);

        /// <summary>
        /// Records that the user accepted the latest version; true when the server stored it.
        /// </summary>
        Task<bool> StoreTermsConditionsInfo(CancellationToken cancellationToken);
    }
}
