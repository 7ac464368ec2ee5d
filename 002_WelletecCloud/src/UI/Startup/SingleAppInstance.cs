/*
 * Keeps one running instance per identifier. The first process holds a named mutex and starts a
 * named-pipe server. A later process finds the mutex, and can then write to the pipe to raise
 * FirstInstanceHandle inside the first process. Stop releases the mutex and the server.
 */
using System. Runtime.InteropServices;
using System;
using System.IO;
using System.Threading;
using System.IO.Pipes;
using Welletec.Cloud.Core.SyncStatusServer;

namespace Welletec.Cloud.UI.Startup
{
    class SingleAppInstance : MarshalByRefObject
    {
        /// <summary>
        /// Used by both the server started in AmIFirstOrCreate and the client in
        /// RunHandleOnFirstInstance; the mutex uses appIdentifier instead.
        /// </summary>
        static string _pipeName = "welletec.single.instance.1";
        static Mutex _mutex;
        public delegate void ReceiveDelegate(string[] args);

        public static ReceiveDelegate FirstInstanceHandle { get; set; }

        public static bool AmIFirst(string appIdentifier)
        {
            // Only checks whether the mutex exists; nothing is created or kept.
            if (Mutex.TryOpenExisting(appIdentifier, out var mutex))
                return false;

            return true;
        }
      

        public static bool AmIFirstOrCreate(string appIdentifier)
        {
            if (Mutex.TryOpenExisting(appIdentifier, out var mutex))
                return false;

            // Created already owned, and the static field keeps it alive until Stop closes it.
            _mutex = new Mutex(true, appIdentifier);
          
            // Receive is the callback the pipe server uses for incoming messages.
            _pipeServer = PipeServerFactory.Create(_pipeName, 512, 64, 1, Receive);

            _pipeServer.Start();
            
            return true;
        }

        public static void RunHandleOnFirstInstance()
        {
            using (var pipeClient = new NamedPipeClientStream(_pipeName))
            {
                // Waits up to 100 ms for the server; if no server is listening, Connect throws.
                pipeClient.Connect(100/*just to be sure*/);

                using (var sw = new StreamWriter(pipeClient))
                {
                    // The line's content is ignored by Receive; the connection alone triggers the
                    // handler.
                    sw.WriteLine(""/*no command yet*/);
                    sw.Flush();
                }
            }
        }

        public static void Stop()
        {
            try
            {
                // The null checks let Stop run more than once, and any exception is swallowed.
                if (_mutex != null)
                {
                    _mutex.Close();
                    _mutex.Dispose();
                    _mutex = null;
                }

                if (_pipeServer != null)
                {
                    _pipeServer.Stop();
                    _pipeServer.Dispose();
                    _pipeServer = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static void Dispose() => Stop();

        private static string Receive(String s)
        {
            // The handler always gets null arguments and is skipped if none is set.
            FirstInstanceHandle?.Invoke(null/*no command implemented yet. You can return he command line here (args)*/);

            return ""; //return nothing to client
        }

        private static IPipeServer _pipeServer;

    }
}
