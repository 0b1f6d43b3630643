// Stand-in for XLabs.Ioc (XLabs.IoC), not served by any registry here: only the members this project calls.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>();

        object Resolve(Type type);
    }

    /// <summary>
    /// The process-wide resolver; resolving before SetResolver, or an unregistered type, gives null.
    /// </summary>
    public static class Resolver
    {
        private static IResolver current;

        public static void SetResolver(IResolver resolver)
        {
            current = resolver;
        }

        public static T Resolve<T>()
        {
            return current == null ? default(T) : current.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return current?.Resolve(type);
        }
    }

    /// <summary>
    /// Keeps one registration per type; registering a type again replaces the earlier one.
    /// </summary>
    public class SimpleContainer : IResolver
    {
        private readonly Dictionary<Type, Lazy<object>> registrations = new Dictionary<Type, Lazy<object>>();

        public SimpleContainer Register<T>(T instance) where T : class
        {
            return Add(typeof(T), new Lazy<object>(() => instance));
        }

        public IResolver GetResolver()
        {
            return this;
        }

        public T Resolve<T>()
        {
            return Resolve(typeof(T)) is T value ? value : default(T);
        }

        public object Resolve(Type type)
        {
            Lazy<object> entry;
            lock (registrations)
            {
                registrations.TryGetValue(type, out entry);
            }
            return entry?.Value;
        }

        private SimpleContainer Add(Type type, Lazy<object> entry)
        {
            lock (registrations)
            {
                registrations[type] = entry;
            }
            return this;
        }
    }
}
