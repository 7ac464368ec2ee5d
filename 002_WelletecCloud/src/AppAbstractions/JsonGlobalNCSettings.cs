namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Network configuration loaded from the global configuration service.
    /// </summary>
    public class JsonGlobalNCSettings : JsonBaseNCSettings
    {
    }
}
