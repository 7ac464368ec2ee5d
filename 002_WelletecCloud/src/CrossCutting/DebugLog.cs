using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// In-memory trace shown by the sync debug window: the changes being uploaded, keyed by path, and the
    /// latest debug lines, oldest first.
    /// </summary>
    public static class DebugLog
    {
        private const int MaxLines = 200;

        public static ChangeLogList ChangeLogs { get; } = new ChangeLogList();

        public static ConcurrentQueue<string> Log { get; } = new ConcurrentQueue<string>();

        public static void Write(string line)
        {
            Log.Enqueue($"{DateTime.Now:HH:mm:ss.fff} {line}");
            while (Log.Count > MaxLines && Log.TryDequeue(out _))
            {
            }
        }

        public class ChangeLogList
        {
            private readonly ConcurrentDictionary<string, string> _changes = new ConcurrentDictionary<string, string>();

            public void Set(string path, string state)
            {
                _changes[path] = $"{path} [{state}]";
            }

            public void Remove(string path)
            {
                _changes.TryRemove(path, out _);
            }

            public IReadOnlyList<string> GetAll()
            {
                return _changes.OrderBy(c => c.Key).Select(c => c.Value).ToList();
            }
        }
    }
}
