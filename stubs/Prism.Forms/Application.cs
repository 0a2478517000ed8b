// Stand-in for Prism's application base (Prism namespace) and the small Prism.AppModel, Prism.Events, Prism.Behaviors, Prism.Logging parts.
using System;
using System.Collections.Generic;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    /// <summary>Builds the container (the platform initializer's registrations, then the app's), then calls OnInitialized.</summary>
    public abstract class PrismApplicationBase : Application
    {
        readonly IPlatformInitializer _platformInitializer;
        IContainerExtension _container;

        protected PrismApplicationBase() : this(null) { }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            _platformInitializer = platformInitializer;
            ContainerLocator.SetContainerExtension(CreateContainerExtension);
            _container = ContainerLocator.Current;
            RegisterRequiredTypes(_container);
            _platformInitializer?.RegisterTypes(_container);
            RegisterTypes(_container);
            _container.FinalizeExtension();
            NavigationService = _container.Resolve<INavigationService>();
            OnInitialized();
        }

        public IContainerProvider Container => _container;

        /// <summary>The running app's container (ContainerLocator may since have been pointed elsewhere).</summary>
        internal static IContainerExtension AppContainer => (Current as PrismApplicationBase)?._container ?? ContainerLocator.Current;

        /// <summary>Not bound to a page: relative navigation starts from the current page.</summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), _container);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), _container);
            containerRegistry.RegisterInstance(typeof(IContainerRegistry), _container);
            containerRegistry.Register(typeof(INavigationService), typeof(PageNavigationService));
            containerRegistry.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            containerRegistry.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep() => PageUtilities.OnApplicationLifecycle(true);

        protected override void OnResume() => PageUtilities.OnApplicationLifecycle(false);
    }
}

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }

    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public abstract class EventBase { }

    public class PubSubEvent<TPayload> : EventBase
    {
        readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// Holds a strong reference to every action and returns nothing, unlike Prism, whose
        /// Subscribe keeps subscribers weakly by default and returns a SubscriptionToken.
        /// </summary>
        public void Subscribe(Action<TPayload> action) { lock (_subscribers) _subscribers.Add(action); }
        public void Unsubscribe(Action<TPayload> action) { lock (_subscribers) _subscribers.Remove(action); }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers) subscribers = _subscribers.ToArray();
            foreach (var s in subscribers) s(payload);
        }
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var e)) _events[typeof(TEvent)] = e = new TEvent();
                return (TEvent)e;
            }
        }
    }
}

namespace Prism.Behaviors
{
    /// <summary>A behavior that knows its element and shares its BindingContext.</summary>
    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = AssociatedObject?.BindingContext;
    }
}

namespace Prism.Logging
{
    public interface ILoggerFacade
    {
        void Log(string message);
    }
}
