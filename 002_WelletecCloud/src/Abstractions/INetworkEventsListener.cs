namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Follows network availability and address changes.
    /// </summary>
    public interface INetworkEventsListener : IEventsListener
    {
        bool VerifyNetworkAvailability();
    }
}
