namespace Welletec.Cloud.Core.SyncStatusServer
{
    public static class PipeServerFactory
    {
        /// <summary>
        /// A server on pipe <paramref name="pipeName"/> that passes each received line to
        /// <paramref name="handler"/> and writes back its answer.
        /// </summary>
        public static IPipeServer Create(string pipeName, int inBufferSize, int outBufferSize, int maxInstances,
            Func<string, string> handler)
        {
            return new PipeServer(pipeName, inBufferSize, outBufferSize, maxInstances, handler);
        }
    }
}
