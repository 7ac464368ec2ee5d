using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net.AppEnvironment.Production
{
    /// <summary>Build configuration of the Production environment.</summary>
    public class ClientInfoConfig : IClientInfoConfig
    {
        public ClientInfo.SncConfig GetBuildConfig() => new ClientInfo.SncConfig
        {
            Environment = "Production",
            AppName = "Dalradex Cloud",
            ProductName = "Dalradex Cloud",
            CustomerName = "Dalradex",
            ApplicationIdentifier = "dalradex-desktop",
            Opco = "dalradex"
        };
    }
}
