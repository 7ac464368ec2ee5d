using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A component that keeps its own view of the data store and refreshes it on request.
    /// </summary>
    public interface IDataStoreConsumer
    {
        Task UpdateBackingDataStore();
    }
}
