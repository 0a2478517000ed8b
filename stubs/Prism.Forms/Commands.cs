// Stand-in for Prism.Commands: DelegateCommand / DelegateCommand<T> with CanExecute, ObservesProperty, ObservesCanExecute.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Does not implement IActiveAware, unlike Prism's DelegateCommandBase, which does (IsActive,
    /// IsActiveChanged).
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        readonly HashSet<string> _observed = new HashSet<string>();

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(_ => handler(this, EventArgs.Empty), null);
            else
                handler(this, EventArgs.Empty);
        }

        public void RaiseCanExecuteChanged() => OnCanExecuteChanged();

        void ICommand.Execute(object parameter) => ExecuteCore(parameter);
        bool ICommand.CanExecute(object parameter) => CanExecuteCore(parameter);
        protected abstract void ExecuteCore(object parameter);
        protected abstract bool CanExecuteCore(object parameter);

        protected void ObservesPropertyInternal<T>(Expression<Func<T>> propertyExpression)
        {
            if (!_observed.Add(propertyExpression.ToString()))
                throw new ArgumentException($"{propertyExpression} is already being observed.");
            new PropertyObserver(propertyExpression.Body, RaiseCanExecuteChanged).Subscribe();
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();
        protected override void ExecuteCore(object parameter) => Execute();
        protected override bool CanExecuteCore(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecute = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;
        Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// Accepts any T, unlike Prism, which throws InvalidCastException here when T is a
        /// non-nullable value type.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);
        protected override void ExecuteCore(object parameter) => Execute(parameter == null ? default : (T)parameter);
        protected override bool CanExecuteCore(object parameter) => CanExecute(parameter == null ? default : (T)parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var canExecute = canExecuteExpression.Compile();
            _canExecute = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>Watches a property chain (() => A.B.C): a change of any link raises the callback and re-attaches.</summary>
    sealed class PropertyObserver
    {
        readonly List<MemberInfo> _chain = new List<MemberInfo>();
        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _subscriptions = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        readonly object _root;
        readonly Action _changed;

        public PropertyObserver(Expression body, Action changed)
        {
            _changed = changed;
            var e = body;
            while (e is MemberExpression m)
            {
                _chain.Insert(0, m.Member);
                e = m.Expression;
            }
            if (_chain.Count == 0 || (e != null && !(e is ConstantExpression)))
                throw new NotSupportedException($"Only property chains can be observed: {body}");
            _root = (e as ConstantExpression)?.Value;
        }

        public void Subscribe()
        {
            foreach (var (source, handler) in _subscriptions) source.PropertyChanged -= handler;
            _subscriptions.Clear();
            var current = _root;
            foreach (var member in _chain)
            {
                if (current is INotifyPropertyChanged npc)
                {
                    var name = member.Name;
                    PropertyChangedEventHandler handler = (s, a) =>
                    {
                        if (!string.IsNullOrEmpty(a.PropertyName) && a.PropertyName != name) return;
                        Subscribe();
                        _changed();
                    };
                    npc.PropertyChanged += handler;
                    _subscriptions.Add((npc, handler));
                }
                try { current = member is PropertyInfo p ? p.GetValue(current) : ((FieldInfo)member).GetValue(current); }
                catch { break; }
                if (current == null) break;
            }
        }
    }
}
