using System.IO;
using Welletec.Cloud.UI.Models;

namespace Welletec.CrossCutting
{
    /// <summary>
    /// The queue of changes waiting for the next sync pass; one entry per path. A local change
    /// whose file is gone leaves the queue when the queue is next read.
    /// </summary>
    public class ChangesProvider
    {
        private readonly object _lock = new object();
        private readonly List<Change> _changes = new List<Change>();

        public void Enqueue(Change change)
        {
            lock (_lock)
            {
                var path = change.GetChangePath();
                _changes.RemoveAll(c => c.Type == change.Type && string.Equals(c.GetChangePath(), path, StringComparison.OrdinalIgnoreCase));
                _changes.Add(change);
            }
        }

        public void Remove(Change change)
        {
            lock (_lock)
            {
                _changes.Remove(change);
            }
        }

        public void RemoveUnder(string path)
        {
            lock (_lock)
            {
                _changes.RemoveAll(c => c.GetChangePath()?.StartsWith(path, StringComparison.OrdinalIgnoreCase) == true);
            }
        }

        /// <summary>
        /// The queued changes of the given types, or all of them when no type is given.
        /// </summary>
        public List<Change> GetAllChanges(params ChangeType[] types)
        {
            lock (_lock)
            {
                RemoveGone();
                return _changes.Where(c => types.Length == 0 || types.Contains(c.Type)).ToList();
            }
        }

        public bool HasChanges(params ChangeType[] types)
        {
            lock (_lock)
            {
                RemoveGone();
                return _changes.Any(c => types.Length == 0 || types.Contains(c.Type));
            }
        }

        private void RemoveGone()
        {
            _changes.RemoveAll(c => c.ClientUpload != null && !File.Exists(c.ClientUpload.ClientPath));
        }

        public void Clear()
        {
            lock (_lock)
            {
                _changes.Clear();
            }
        }
    }
}
