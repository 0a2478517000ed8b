using System;
using System.Collections.Generic;
using System.Linq;

namespace EvleVik.Extensions
{
    public static class EnumerableExtension
    {
        #region Methods

        /// <summary>
        /// Takes the last n items from an IEnumerable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="n">amount of elements to take</param>
        /// <returns></returns>
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int n)
        {
            // Materialises the source once so that counting and skipping don't enumerate it twice.
            // An array is used as it is.
            var data = source as T[] ?? source.ToArray();
            // Math.Max keeps the skip at zero when n exceeds the count: 3 items with n = 5 gives
            // all 3.
            return data.Skip(Math.Max(0, data.Count() - n));
        }

        #endregion
    }
}
