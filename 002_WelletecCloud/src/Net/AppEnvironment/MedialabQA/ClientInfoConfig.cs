using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net.AppEnvironment.MedialabQA
{
    /// <summary>Build configuration of the MedialabQA environment.</summary>
    public class ClientInfoConfig : IClientInfoConfig
    {
        public ClientInfo.SncConfig GetBuildConfig() => new ClientInfo.SncConfig
        {
            Environment = "MedialabQA",
            AppName = "Dalradex Cloud",
            ProductName = "Dalradex Cloud",
            CustomerName = "Dalradex",
            ApplicationIdentifier = "dalradex-desktop-medialabqa",
            Opco = "dalradex"
        };
    }
}
