using System.Threading.Tasks;

namespace Welletec.Cloud.Abstractions
{
    public interface IProjectionUpgrade
    {
        Task UpgradeAndSetUp();
    }
}
