namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Follows session and power events of the system (log-off, shut-down, sleep, wake-up).
    /// </summary>
    public interface ISystemEventsListener : IEventsListener
    {
    }
}
