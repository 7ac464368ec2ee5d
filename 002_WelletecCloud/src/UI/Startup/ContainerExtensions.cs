using System;
using System.Linq;
using System.Reflection;
using Splat;

namespace Welletec.Cloud
{
    /// <summary>
    /// Splat registration helpers that build a class through its public constructor, resolving each
    /// constructor parameter by its type from <see cref="Locator.Current"/>. It sits in the namespace
    /// that encloses all its callers so it is found before Caliburn.Micro's ContainerExtensions.
    /// </summary>
    public static class ContainerExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="T"/> as itself; a new instance is built on each request.
        /// </summary>
        public static void Register<T>(this IMutableDependencyResolver resolver, string contract = null)
        {
            resolver.Register(() => Create(typeof(T)), typeof(T), contract);
        }

        /// <summary>
        /// Registers <typeparamref name="TImplementation"/> for <typeparamref name="TService"/>; a new
        /// instance is built on each request.
        /// </summary>
        public static void Register<TService, TImplementation>(this IMutableDependencyResolver resolver, string contract = null)
            where TImplementation : TService
        {
            resolver.Register(() => Create(typeof(TImplementation)), typeof(TService), contract);
        }

        /// <summary>
        /// Registers <typeparamref name="T"/> as itself; one instance is built on first request.
        /// </summary>
        public static void RegisterLazySingleton<T>(this IMutableDependencyResolver resolver, string contract = null)
        {
            resolver.RegisterLazySingleton(() => Create(typeof(T)), typeof(T), contract);
        }

        /// <summary>
        /// Registers <typeparamref name="TImplementation"/> for <typeparamref name="TService"/>; one
        /// instance is built on first request.
        /// </summary>
        public static void RegisterLazySingleton<TService, TImplementation>(this IMutableDependencyResolver resolver, string contract = null)
            where TImplementation : TService
        {
            resolver.RegisterLazySingleton(() => Create(typeof(TImplementation)), typeof(TService), contract);
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters. A parameter the
        /// locator cannot resolve gets its default value when it has one, otherwise null.
        /// </summary>
        private static object Create(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException($"{type.FullName} has no public constructor");
            }

            var arguments = constructor.GetParameters()
                .Select(p => Locator.Current.GetService(p.ParameterType) ?? (p.HasDefaultValue ? p.DefaultValue : null))
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
