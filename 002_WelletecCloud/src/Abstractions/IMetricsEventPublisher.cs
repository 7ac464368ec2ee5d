using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Sends stored metrics events to the APM server.
    /// </summary>
    public interface IMetricsEventPublisher
    {
        /// <summary>
        /// Starts the periodic sending of stored events.
        /// </summary>
        void Publish();

        /// <summary>
        /// Sends every stored event once.
        /// </summary>
        Task BulkPublish();
    }
}
