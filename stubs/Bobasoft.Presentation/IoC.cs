// Stand-in for the Bobasoft framework library's dependency container (IoC facade, resolver,
// lifetimes and the Dependency attribute): written from the program's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bobasoft
{
    public enum Lifetime
    {
        Transient,
        Singleton
    }

    /// <summary>
    /// Names the registration a constructor parameter is resolved from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public interface IDependencyResolver
    {
        void Register<T>(T instance);
        void Register<TService, TImpl>() where TImpl : TService;
        void Register<TService, TImpl>(Lifetime lifetime, string name) where TImpl : TService;
        T Resolve<T>();
        T Resolve<T>(string name);
    }

    public class DependencyResolver : IDependencyResolver
    {
        private class Registration
        {
            public Type Implementation;
            public Lifetime Lifetime;
            public object Instance;
        }

        private readonly Dictionary<Tuple<Type, string>, Registration> _registrations = new Dictionary<Tuple<Type, string>, Registration>();
        private readonly object _sync = new object();

        public void Register<T>(T instance)
        {
            Add(typeof(T), null, new Registration { Implementation = instance.GetType(), Lifetime = Lifetime.Singleton, Instance = instance });
        }

        public void Register<TService, TImpl>() where TImpl : TService
        {
            Register<TService, TImpl>(Lifetime.Singleton, null);
        }

        public void Register<TService, TImpl>(Lifetime lifetime, string name) where TImpl : TService
        {
            Add(typeof(TService), name, new Registration { Implementation = typeof(TImpl), Lifetime = lifetime });
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public T Resolve<T>(string name)
        {
            return (T)Resolve(typeof(T), name);
        }

        private object Resolve(Type type, string name = null)
        {
            Registration registration;
            lock (_sync)
            {
                if (!_registrations.TryGetValue(Tuple.Create(type, name), out registration))
                {
                    if (name != null || type.IsAbstract || type.IsInterface)
                        throw new InvalidOperationException(string.Format("No registration for {0} named '{1}'.", type, name));
                    return Create(type);
                }

                if (registration.Instance != null)
                    return registration.Instance;
            }

            var instance = Create(registration.Implementation);
            if (registration.Lifetime == Lifetime.Singleton)
            {
                lock (_sync)
                {
                    if (registration.Instance == null)
                        registration.Instance = instance;
                    return registration.Instance;
                }
            }
            return instance;
        }

        private void Add(Type service, string name, Registration registration)
        {
            lock (_sync)
            {
                _registrations[Tuple.Create(service, name)] = registration;
            }
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                return Activator.CreateInstance(type);

            var arguments = constructor.GetParameters()
                .Select(p => Resolve(p.ParameterType, p.GetCustomAttribute<DependencyAttribute>()?.Name))
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public static class IoC
    {
        private static IDependencyResolver _resolver;

        public static void Initialize(IDependencyResolver resolver)
        {
            _resolver = resolver;
        }

        public static void Register<T>(T instance)
        {
            _resolver.Register(instance);
        }

        public static void Register<TService, TImpl>() where TImpl : TService
        {
            _resolver.Register<TService, TImpl>();
        }

        public static void Register<TService, TImpl>(Lifetime lifetime, string name) where TImpl : TService
        {
            _resolver.Register<TService, TImpl>(lifetime, name);
        }

        public static T Resolve<T>()
        {
            return _resolver.Resolve<T>();
        }

        public static T Resolve<T>(string name)
        {
            return _resolver.Resolve<T>(name);
        }
    }
}
