using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.Net.AppEnvironment.MedialabAPI
{
    /// <summary>Build configuration of the MedialabAPI environment.</summary>
    public class ClientInfoConfig : IClientInfoConfig
    {
        public ClientInfo.SncConfig GetBuildConfig() => new ClientInfo.SncConfig
        {
            Environment = "MedialabAPI",
            AppName = "Dalradex Cloud",
            ProductName = "Dalradex Cloud",
            CustomerName = "Dalradex",
            ApplicationIdentifier = "dalradex-desktop-medialabapi",
            Opco = "dalradex"
        };
    }
}
