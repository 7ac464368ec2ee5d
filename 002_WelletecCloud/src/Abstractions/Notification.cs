using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// A notification kind with a priority (lower shows first) and named values attached to it.
    /// </summary>
    public abstract class Notification : Enumeration
    {
        private readonly Dictionary<string, object> _properties;

        protected Notification(int id, string name, int priority)
            : base(id, name)
        {
            Priority = priority;
            _properties = new Dictionary<string, object>();
        }

        protected Notification(Notification other)
            : base(other.Id, other.Name)
        {
            Priority = other.Priority;
            _properties = new Dictionary<string, object>(other._properties);
        }

        public int Priority { get; }

        public T GetProperty<T>(string name, T defaultValue = default)
        {
            return _properties.TryGetValue(name, out var value) && value is T typed ? typed : defaultValue;
        }

        public void AddProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public void UpdateProperty(string name, object value)
        {
            _properties[name] = value;
        }
    }
}
