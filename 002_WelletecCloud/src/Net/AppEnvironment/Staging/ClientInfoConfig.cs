using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net.AppEnvironment.Staging
{
    /// <summary>Build configuration of the Staging environment.</summary>
    public class ClientInfoConfig : IClientInfoConfig
    {
        public ClientInfo.SncConfig GetBuildConfig() => new ClientInfo.SncConfig
        {
            Environment = "Staging",
            AppName = "Dalradex Cloud",
            ProductName = "Dalradex Cloud",
            CustomerName = "Dalradex",
            ApplicationIdentifier = "dalradex-desktop-staging",
            Opco = "dalradex"
        };
    }
}
