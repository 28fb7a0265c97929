// Replacement of the DryIoc package (not served here): a dependency injection container with the members the app
// calls. Implementations are built by constructor injection through reflection; a registration without reuse is
// transient, Reuse.Singleton gives one shared instance, and a later registration of a service replaces an earlier one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DryIoc
{
    public interface IReuse
    {
    }

    public static class Reuse
    {
        private class SingletonReuse : IReuse
        {
        }

        public static readonly IReuse Singleton = new SingletonReuse();
    }

    public enum IfUnresolved
    {
        Throw,
        ReturnDefault,
        ReturnDefaultIfNotRegistered
    }

    /// <summary>
    /// Rules of a container; this container has a single way of building services, so rules change nothing.
    /// </summary>
    public class Rules
    {
        public static readonly Rules Default = new Rules();

        public Rules WithoutFastExpressionCompiler()
        {
            return this;
        }
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse);
    }

    public interface IResolver
    {
        object Resolve(Type serviceType, IfUnresolved ifUnresolved);
    }

    public interface IContainer : IRegistrator, IResolver, IDisposable
    {
    }

    public class Container : IContainer
    {
        private class Registration
        {
            public Type ImplementationType;
            public IReuse Reuse;
            public object Instance;
        }

        private readonly Dictionary<Type, Registration> registrations = new Dictionary<Type, Registration>();
        private readonly object locker = new object();

        public Container(Func<Rules, Rules> configure)
        {
            configure?.Invoke(Rules.Default);
        }

        public void Register(Type serviceType, Type implementationType, IReuse reuse)
        {
            lock (locker)
            {
                registrations[serviceType] = new Registration { ImplementationType = implementationType, Reuse = reuse };
            }
        }

        public object Resolve(Type serviceType, IfUnresolved ifUnresolved)
        {
            Registration registration;
            lock (locker)
            {
                registrations.TryGetValue(serviceType, out registration);
            }
            if (registration == null)
            {
                if (ifUnresolved == IfUnresolved.Throw)
                {
                    throw new InvalidOperationException($"Unable to resolve {serviceType}: it is not registered.");
                }
                return null;
            }
            if (registration.Reuse != Reuse.Singleton)
            {
                return Create(registration.ImplementationType);
            }
            lock (registration)
            {
                return registration.Instance ?? (registration.Instance = Create(registration.ImplementationType));
            }
        }

        /// <summary>
        /// Calls the public constructor with the most parameters, resolving each parameter from this container.
        /// </summary>
        private object Create(Type implementationType)
        {
            var constructor = implementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, IfUnresolved.Throw)).ToArray();
            return constructor.Invoke(arguments);
        }

        public void Dispose()
        {
            lock (locker)
            {
                foreach (var instance in registrations.Values.Select(r => r.Instance).OfType<IDisposable>())
                {
                    instance.Dispose();
                }
                registrations.Clear();
            }
        }
    }

    public static class Registrator
    {
        public static void Register<TService, TImplementation>(this IRegistrator registrator, IReuse reuse = null)
            where TImplementation : TService
        {
            registrator.Register(typeof(TService), typeof(TImplementation), reuse);
        }
    }

    public static class Resolver
    {
        public static TService Resolve<TService>(this IResolver resolver, IfUnresolved ifUnresolved = IfUnresolved.Throw)
        {
            return (TService)resolver.Resolve(typeof(TService), ifUnresolved);
        }
    }
}
