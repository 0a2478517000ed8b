// Stand-in for Prism.Mvvm: BindableBase, ViewModelLocator (AutowireViewModel) and the view -> view model map.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        protected BindableBase() { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    /// <summary>Which view model a view gets: the registered one, else by name (Views.XPage -> ViewModels.XPageViewModel).</summary>
    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<Type, Type> Map = new Dictionary<Type, Type>();

        public static void Register(Type viewType, Type viewModelType) { lock (Map) Map[viewType] = viewModelType; }

        public static bool IsRegistered(Type viewType) { lock (Map) return Map.ContainsKey(viewType); }

        public static Type GetViewModelType(Type viewType)
        {
            lock (Map)
                if (Map.TryGetValue(viewType, out var vm)) return vm;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false,
            propertyChanged: (b, o, n) => { if ((bool)n) Autowire(b); });

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);
        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        static readonly ConditionalWeakTable<BindableObject, object> Wired = new ConditionalWeakTable<BindableObject, object>();

        /// <summary>Sets the view's view model as its BindingContext, creating it once. A page's view model
        /// gets an INavigationService bound to that page.</summary>
        public static void Autowire(BindableObject view)
        {
            if (Wired.TryGetValue(view, out var existing))
            {
                if (!ReferenceEquals(view.BindingContext, existing)) view.BindingContext = existing;
                return;
            }
            var vmType = ViewModelLocationProvider.GetViewModelType(view.GetType());
            var container = PrismApplicationBase.AppContainer;
            if (vmType == null || container == null) return;
            var vm = view is Page page
                ? container.Resolve(vmType, (typeof(INavigationService), new PageNavigationService(container) { Page = page }))
                : container.Resolve(vmType);
            Wired.Add(view, vm);
            view.BindingContext = vm;
        }
    }
}
