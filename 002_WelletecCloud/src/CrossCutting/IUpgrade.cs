using System.Threading;
using System.Threading.Tasks;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// A step run once after the application was updated.
    /// </summary>
    public interface IUpgrade
    {
        Task Execute(CancellationToken cancellationToken);
    }
}
