using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Base of enumeration classes: a fixed set of named values, each declared as a public static field
    /// of the derived type and identified by its id.
    /// </summary>
    public abstract class Enumeration : IComparable
    {
        protected Enumeration(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        /// <summary>
        /// All values declared as public static fields of <typeparamref name="T"/>.
        /// </summary>
        public static IReadOnlyList<T> GetValues<T>() where T : Enumeration
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => typeof(T).IsAssignableFrom(f.FieldType))
                .Select(f => (T)f.GetValue(null))
                .Where(v => v != null)
                .ToList();
        }

        /// <summary>
        /// The value of <typeparamref name="T"/> with the given name (case-insensitive), or null.
        /// </summary>
        public static T GetValue<T>(string name) where T : Enumeration
        {
            return GetValues<T>().FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The value of <typeparamref name="T"/> with the given id, or null.
        /// </summary>
        public static T GetValue<T>(int id) where T : Enumeration
        {
            return GetValues<T>().FirstOrDefault(v => v.Id == id);
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            return obj is Enumeration other && other.GetType() == GetType() && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GetType(), Id);
        }

        public int CompareTo(object obj)
        {
            return Id.CompareTo(((Enumeration)obj).Id);
        }

        public static bool operator ==(Enumeration left, Enumeration right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Enumeration left, Enumeration right)
        {
            return !Equals(left, right);
        }
    }
}
