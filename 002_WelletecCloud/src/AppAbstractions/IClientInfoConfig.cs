using Welletec.Cloud.Net;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>Build configuration of one environment of the service.</summary>
    public interface IClientInfoConfig
    {
        ClientInfo.SncConfig GetBuildConfig();
    }
}
