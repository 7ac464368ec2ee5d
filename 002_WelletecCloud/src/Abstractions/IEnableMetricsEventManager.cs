namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Marker interface: a class that implements it records metrics events through MetricsEventManagerMixins.
    /// </summary>
    public interface IEnableMetricsEventManager
    {
    }
}
