using System.Threading.Tasks;
using Welletec.Cloud.Core;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Queues and runs the downloads that fill placeholders with their content.
    /// </summary>
    public interface IHydrationService
    {
        void ProcessRequest(Command cmd);

        Task Start();

        Task Shutdown();
    }
}
