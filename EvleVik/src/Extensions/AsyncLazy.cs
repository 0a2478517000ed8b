/*
 * Lazily starts one task on first access of Value. A synchronous factory runs through
 * Task.Factory.StartNew, and an async factory's Task<Task<T>> is flattened by Unwrap, so every
 * caller awaits the same task.
 */
using System;
using System.Threading.Tasks;

namespace EvleVik.Extensions
{
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        #region Constructors

        public AsyncLazy(Func<T> valueFactory)
            : base(() => Task.Factory.StartNew(valueFactory))
        {
        }

        public AsyncLazy(Func<Task<T>> taskFactory)
            : base(() => Task.Factory.StartNew(taskFactory).Unwrap())
        {
        }

        #endregion
    }
}
