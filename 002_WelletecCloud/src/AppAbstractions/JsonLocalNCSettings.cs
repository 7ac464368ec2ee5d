namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Network configuration loaded from the configuration service of the user's region.
    /// </summary>
    public class JsonLocalNCSettings : JsonBaseNCSettings
    {
    }
}
