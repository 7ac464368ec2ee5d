namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Listens to events of the host until stopped.
    /// </summary>
    public interface IEventsListener
    {
        void Listen();

        void Stop();
    }
}
