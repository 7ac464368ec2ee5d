namespace Welletec.Cloud.Core.SyncStatusServer
{
    /// <summary>
    /// A named-pipe server that answers each line it receives.
    /// </summary>
    public interface IPipeServer : IDisposable
    {
        void Start();

        void Stop();
    }
}
