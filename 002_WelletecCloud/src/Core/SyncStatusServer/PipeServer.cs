using System.IO;
using System.IO.Pipes;
using Splat;

namespace Welletec.Cloud.Core.SyncStatusServer
{
    internal class PipeServer : IPipeServer, IEnableLogger
    {
        private readonly string _pipeName;
        private readonly int _inBufferSize;
        private readonly int _outBufferSize;
        private readonly int _maxInstances;
        private readonly Func<string, string> _handler;
        private CancellationTokenSource _cts;
        private readonly List<Task> _listeners = new List<Task>();

        public PipeServer(string pipeName, int inBufferSize, int outBufferSize, int maxInstances, Func<string, string> handler)
        {
            _pipeName = pipeName;
            _inBufferSize = inBufferSize;
            _outBufferSize = outBufferSize;
            _maxInstances = maxInstances;
            _handler = handler;
        }

        public void Start()
        {
            if (_cts != null)
            {
                return;
            }
            _cts = new CancellationTokenSource();
            for (var i = 0; i < _maxInstances; i++)
            {
                _listeners.Add(Task.Run(() => Listen(_cts.Token)));
            }
        }

        private async Task Listen(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, _maxInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous, _inBufferSize, _outBufferSize);
                    await server.WaitForConnectionAsync(token).ConfigureAwait(false);
                    using var reader = new StreamReader(server, leaveOpen: true);
                    var request = await reader.ReadLineAsync(token).ConfigureAwait(false);
                    var answer = _handler(request ?? string.Empty);
                    if (server.IsConnected && !string.IsNullOrEmpty(answer))
                    {
                        using var writer = new StreamWriter(server, leaveOpen: true);
                        await writer.WriteLineAsync(answer).ConfigureAwait(false);
                        await writer.FlushAsync().ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException ex)
                {
                    this.Log().Warn(ex, $"Pipe {_pipeName}: client dropped");
                }
            }
        }

        public void Stop()
        {
            if (_cts == null)
            {
                return;
            }
            _cts.Cancel();
            try
            {
                Task.WaitAll(_listeners.ToArray(), TimeSpan.FromSeconds(2));
            }
            catch (AggregateException)
            {
            }
            _listeners.Clear();
            _cts.Dispose();
            _cts = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
