using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Writes downloaded content into a file being hydrated and reports the progress.
    /// </summary>
    public interface IHydrationProgressService
    {
        void InitializeResources();

        Task<long> ProcessData(HttpContent httpContent, long rangeStart, long endRange, CancellationToken ct);
    }
}
