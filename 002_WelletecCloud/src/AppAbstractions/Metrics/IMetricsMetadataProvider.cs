using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Store of metrics events waiting to be sent, kept until they are removed after a successful post.
    /// </summary>
    public interface IMetricsMetadataProvider
    {
        /// <summary>
        /// Sets the app-data folder the store keeps its records in and loads the records left there by earlier runs.
        /// </summary>
        void Initialize(string appDataPath);

        void AddRecord(IMetricsEventInfo metricsEventInfo);

        /// <summary>
        /// All stored records, oldest first.
        /// </summary>
        Task<List<MetricsEventInfoModel>> GetAll();

        /// <summary>
        /// At most <paramref name="count"/> stored records, oldest first.
        /// </summary>
        Task<List<MetricsEventInfoModel>> GetFewMetrics(int count);

        Task Remove(List<MetricsEventInfoModel> records);
    }
}
