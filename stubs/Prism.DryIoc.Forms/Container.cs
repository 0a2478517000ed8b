// Stand-in for DryIoc (and DryIoc.Microsoft.DependencyInjection): a small container with singletons, transients,
// instances, factories, open generics, IEnumerable<T>, and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DryIoc
{
    public interface IContainer : IServiceProvider, IDisposable
    {
        void Register(Type serviceType, Type implementationType, bool singleton = false, string serviceKey = null);
        void RegisterInstance(Type serviceType, object instance, string serviceKey = null);
        void RegisterDelegate(Type serviceType, Func<IContainer, object> factory, bool singleton = false, string serviceKey = null);
        bool IsRegistered(Type serviceType, string serviceKey = null);

        /// <summary>Overrides supply arguments of the given types to everything created for this call (not to singletons).</summary>
        object Resolve(Type serviceType, string serviceKey = null, IEnumerable<KeyValuePair<Type, object>> overrides = null, bool throwIfUnresolved = true);
    }

    public sealed class Container : IContainer
    {
        sealed class Registration
        {
            public Type Implementation;
            public Func<IContainer, object> Factory;
            public bool Singleton, Created;
            public object Instance;
            public readonly Dictionary<Type, object> ClosedInstances = new Dictionary<Type, object>();
        }

        readonly Dictionary<(Type, string), List<Registration>> _registrations = new Dictionary<(Type, string), List<Registration>>();

        public void Register(Type serviceType, Type implementationType, bool singleton = false, string serviceKey = null)
        {
            if (implementationType.IsAbstract || implementationType.IsInterface)
                throw new ArgumentException($"{implementationType} cannot be created: it is abstract.");
            Add(serviceType, serviceKey, new Registration { Implementation = implementationType, Singleton = singleton });
        }

        public void RegisterInstance(Type serviceType, object instance, string serviceKey = null) =>
            Add(serviceType, serviceKey, new Registration { Instance = instance, Created = true, Singleton = true });

        public void RegisterDelegate(Type serviceType, Func<IContainer, object> factory, bool singleton = false, string serviceKey = null) =>
            Add(serviceType, serviceKey, new Registration { Factory = factory, Singleton = singleton });

        void Add(Type serviceType, string key, Registration registration)
        {
            lock (_registrations)
            {
                if (!_registrations.TryGetValue((serviceType, key), out var list)) _registrations[(serviceType, key)] = list = new List<Registration>();
                list.Add(registration);
            }
        }

        public bool IsRegistered(Type serviceType, string serviceKey = null) => All(serviceType, serviceKey).Count > 0;

        List<Registration> All(Type serviceType, string key)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue((serviceType, key), out var list)) return list.ToList();
                if (serviceType.IsConstructedGenericType && _registrations.TryGetValue((serviceType.GetGenericTypeDefinition(), key), out list))
                    return list.ToList();
                return new List<Registration>();
            }
        }

        public object GetService(Type serviceType) => Resolve(serviceType, null, null, false);

        public object Resolve(Type serviceType, string serviceKey = null, IEnumerable<KeyValuePair<Type, object>> overrides = null, bool throwIfUnresolved = true)
        {
            if (TryResolve(serviceType, serviceKey, overrides?.ToList(), 0, out var value)) return value;
            if (throwIfUnresolved)
                throw new InvalidOperationException($"Unable to resolve {serviceType}{(serviceKey == null ? "" : $" '{serviceKey}'")}: it is not registered and cannot be created.");
            return null;
        }

        bool TryResolve(Type type, string key, List<KeyValuePair<Type, object>> overrides, int depth, out object value)
        {
            if (depth > 64) throw new InvalidOperationException($"Recursive dependency while resolving {type}.");
            value = null;
            if (key == null && overrides != null)
                foreach (var o in overrides)
                    if (o.Key == type) { value = o.Value; return true; }
            var registration = All(type, key).LastOrDefault();
            if (registration != null) { value = Produce(registration, type, overrides, depth); return true; }
            if (key != null) return false;
            if (type == typeof(IContainer) || type == typeof(IServiceProvider) || type == typeof(Container)) { value = this; return true; }
            if (type.IsConstructedGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var element = type.GetGenericArguments()[0];
                var all = All(element, null);
                var array = Array.CreateInstance(element, all.Count);
                for (var i = 0; i < all.Count; i++) array.SetValue(Produce(all[i], element, overrides, depth), i);
                value = array;
                return true;
            }
            if (!CanCreate(type)) return false;
            value = Construct(type, overrides, depth);
            return true;
        }

        static bool CanCreate(Type type) =>
            type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructors().Length > 0;

        object Produce(Registration r, Type serviceType, List<KeyValuePair<Type, object>> overrides, int depth)
        {
            if (r.Created) return r.Instance;
            var type = r.Implementation != null && r.Implementation.IsGenericTypeDefinition
                ? r.Implementation.MakeGenericType(serviceType.GetGenericArguments()) : r.Implementation;
            object Create(List<KeyValuePair<Type, object>> o) => r.Factory != null ? r.Factory(this) : Construct(type, o, depth + 1);
            if (!r.Singleton) return Create(overrides);
            lock (r)
            {
                if (type != r.Implementation)
                {
                    if (!r.ClosedInstances.TryGetValue(type, out var closed)) r.ClosedInstances[type] = closed = Create(null);
                    return closed;
                }
                if (!r.Created) { r.Instance = Create(null); r.Created = true; }
                return r.Instance;
            }
        }

        /// <summary>Uses the constructor with the most parameters that can all be supplied (registered,
        /// overridden or defaulted); a single constructor is always used.</summary>
        object Construct(Type type, List<KeyValuePair<Type, object>> overrides, int depth)
        {
            bool Known(ParameterInfo p) => overrides?.Any(o => o.Key == p.ParameterType) == true || IsRegistered(p.ParameterType)
                || p.ParameterType == typeof(IContainer) || p.ParameterType == typeof(IServiceProvider)
                || (p.ParameterType.IsConstructedGenericType && p.ParameterType.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var ctors = type.GetConstructors();
            var ctor = ctors.Length == 1 ? ctors[0]
                : ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault(c => c.GetParameters().All(p => Known(p) || p.HasDefaultValue))
                  ?? ctors.OrderBy(c => c.GetParameters().Length).First();
            var args = ctor.GetParameters().Select(p =>
            {
                if (!Known(p) && p.HasDefaultValue) return p.DefaultValue;
                if (TryResolve(p.ParameterType, null, overrides, depth + 1, out var v)) return v;
                if (p.HasDefaultValue) return p.DefaultValue;
                throw new InvalidOperationException($"Unable to resolve parameter '{p.Name}' ({p.ParameterType}) of {type}.");
            }).ToArray();
            try { return ctor.Invoke(args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void Dispose()
        {
            List<Registration> all;
            lock (_registrations) all = _registrations.Values.SelectMany(l => l).ToList();
            // Only singletons built from a type are disposed here; DryIoc also disposes disposable
            // singletons made by registered delegates.
            foreach (var r in all.Where(r => r.Singleton && r.Factory == null && r.Implementation != null))
                foreach (var o in (r.Created ? new[] { r.Instance } : new object[0]).Concat(r.ClosedInstances.Values))
                    (o as IDisposable)?.Dispose();
        }
    }
}

namespace DryIoc.ImTools
{
    public static class ArrayTools
    {
        public static T FindFirst<T>(this T[] source, Func<T, bool> predicate) =>
            source == null ? default : source.FirstOrDefault(predicate);
    }
}

namespace DryIoc.Microsoft.DependencyInjection
{
    using global::Microsoft.Extensions.DependencyInjection;

    public static class DryIocAdapter
    {
        /// <summary>Adds the service collection's registrations (scoped ones live as singletons).</summary>
        public static void Populate(this IContainer container, IServiceCollection services)
        {
            foreach (var d in services)
            {
                if (d.IsKeyedService) continue;
                var singleton = d.Lifetime != ServiceLifetime.Transient;
                if (d.ImplementationInstance != null) container.RegisterInstance(d.ServiceType, d.ImplementationInstance);
                else if (d.ImplementationFactory != null)
                {
                    var factory = d.ImplementationFactory;
                    container.RegisterDelegate(d.ServiceType, c => factory(c), singleton);
                }
                else container.Register(d.ServiceType, d.ImplementationType, singleton);
            }
            if (!container.IsRegistered(typeof(IServiceScopeFactory)))
                container.RegisterInstance(typeof(IServiceScopeFactory), new ScopeFactory(container));
        }

        public static IServiceProvider GetServiceProvider(this IContainer container) => container;

        sealed class ScopeFactory : IServiceScopeFactory, IServiceScope
        {
            public ScopeFactory(IServiceProvider provider) => ServiceProvider = provider;
            public IServiceProvider ServiceProvider { get; }
            /// <summary>
            /// Every scope is this one object over the root container, and disposing it does
            /// nothing; DryIoc opens a new scope with its own scoped instances and disposes them
            /// with it.
            /// </summary>
            public IServiceScope CreateScope() => this;
            public void Dispose() { }
        }
    }
}
