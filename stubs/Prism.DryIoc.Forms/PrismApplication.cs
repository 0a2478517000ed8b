// Stand-in for Prism.DryIoc.Forms (PrismApplication, DryIocContainerExtension) and Prism.Plugin.Popups (popup pages on Rg's popup stack).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using Prism.Ioc;
using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.DryIoc")]

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication() : this(null) { }

        protected PrismApplication(IPlatformInitializer platformInitializer) : base(platformInitializer) { }

        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension();
    }

    public class DryIocContainerExtension : IContainerExtension<IContainer>
    {
        /// <summary>
        /// Uses DryIoc's default rules, unlike Prism's DryIocContainerExtension, which builds its
        /// container with its own DefaultRules.
        /// </summary>
        public DryIocContainerExtension() : this(new Container()) { }

        public DryIocContainerExtension(IContainer container) => Instance = container;

        public IContainer Instance { get; }

        public void FinalizeExtension() { }

        public object Resolve(Type type) => Instance.Resolve(type);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) =>
            Instance.Resolve(type, null, parameters.Select(p => new KeyValuePair<Type, object>(p.Type, p.Instance)));

        public object Resolve(Type type, string name) => Instance.Resolve(type, name);

        public T Resolve<T>() => (T)Instance.Resolve(typeof(T));

        public IContainerRegistry RegisterInstance(Type type, object instance) => RegisterInstance(type, instance, null);

        public IContainerRegistry RegisterInstance(Type type, object instance, string name)
        {
            Instance.RegisterInstance(type, instance, name);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.Register(from, to, true);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod(), true);
            return this;
        }

        public IContainerRegistry Register(Type from, Type to) => Register(from, to, null);

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            Instance.Register(from, to, false, name);
            return this;
        }

        public IContainerRegistry Register(Type type, Func<object> factoryMethod)
        {
            Instance.RegisterDelegate(type, _ => factoryMethod());
            return this;
        }

        public bool IsRegistered(Type type) => Instance.IsRegistered(type);

        public bool IsRegistered(Type type, string name) => Instance.IsRegistered(type, name);
    }

    public static class DryIocExtensions
    {
        /// <summary>The DryIoc container behind a Prism container.</summary>
        public static IContainer GetContainer(this IContainerProvider containerProvider) =>
            ((IContainerExtension<IContainer>)containerProvider).Instance;
    }
}

namespace Prism.Plugin.Popups
{
    public static class PopupRegistrationExtensions
    {
        /// <summary>From now on navigating to a PopupPage pushes it on Rg's popup stack, and going back from it pops it.</summary>
        public static IContainerRegistry RegisterPopupNavigationService(this IContainerRegistry containerRegistry)
        {
            // Registered under the PopupNavigation type, where Prism.Plugin.Popups registers
            // IPopupNavigation and its own popup-aware INavigationService.
            containerRegistry.RegisterInstance(typeof(PopupNavigation), PopupNavigation.Instance);
            return containerRegistry.RegisterInstance(typeof(IPopupStack), new RgPopupStack());
        }

        sealed class RgPopupStack : IPopupStack
        {
            public bool IsPopup(Page page) => page is PopupPage;
            public IReadOnlyList<Page> Pages => PopupNavigation.Instance.PopupStack;
            public Task PushAsync(Page page, bool animated) => PopupNavigation.Instance.PushAsync((PopupPage)page, animated);
            public Task RemoveAsync(Page page, bool animated) => PopupNavigation.Instance.RemovePageAsync((PopupPage)page, animated);
        }
    }
}
