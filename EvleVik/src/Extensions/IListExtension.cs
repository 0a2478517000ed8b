/*
 * Finds the element type of a list. It first checks whether the runtime type is itself IList<T>,
 * then each interface that type implements, and returns the first T it finds. For a List<string>
 * the class check fails and the IList<string> interface yields string. A plain ArrayList
 * implements no IList<T>, so the result is false with innerType null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvleVik.Extensions
{
    public static class IListExtension
    {
        #region Methods

        public static bool TryListOfWhat(this IList me, out Type innerType)
        {
            var type = me.GetType();

            Func<Type, Type> getIListImplementation = i => 
                    i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>) ? 
                            i.GetGenericArguments().Single() : null;

            innerType = getIListImplementation(type);
            if (innerType != null)
            {
                return true;
            }

            foreach (var iType in type.GetInterfaces())
            {
                innerType = getIListImplementation(iType);
                if (innerType != null)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
