/*
 * Reflection and JSON helpers for arbitrary objects: JSON text or an HTTP JSON body, copying
 * public properties with the same name between objects, filling properties marked with
 * MatchParentAttribute from a named parent property, and disposal that clears the caller's
 * reference.
 */
using Newtonsoft.Json;
using EvleVik.Attributes;
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;

namespace EvleVik.Extensions
{
    public static class ObjectExtension
    {
        #region Methods

        public static string ToJson(this object self) => JsonConvert.SerializeObject(self);

        public static void CopyPropertiesFrom(this object self, object parent)
        {
            if (parent is null)
            {
                return;
            }

            var copyPropertiesFrom = parent.GetType().GetProperties();
            var selfProperties = self.GetType().GetProperties();

            foreach (var p in copyPropertiesFrom)
            {
                foreach (var p2 in selfProperties)
                {
                    // A property is copied only when the target's property is writable and has the
                    // same name and exactly the same type, so an int source does not fill an int?
                    // target.
                    if (!p2.CanWrite || p.Name != p2.Name || p.PropertyType != p2.PropertyType)
                    {
                        continue;
                    }

                    p2.SetValue(self, p.GetValue(parent));
                    // Stops at the first matching target property, so each source property is
                    // written at most once.
                    break;
                }
            }
        }

        public static void MatchPropertiesFrom(this object self, object parent)
        {
            foreach (var p in self.GetType().GetProperties())
            {
                var attributes = p.GetCustomAttributes(typeof(MatchParentAttribute), true);
                bool hasMatchParentAttribute = false;
                MatchParentAttribute matchParentAttribute = null;
                foreach (var a in attributes)
                {
                    // GetCustomAttributes also returns subclasses of MatchParentAttribute; this
                    // exact-type check ignores them, so only the attribute itself triggers
                    // matching.
                    if (a.GetType() == typeof(MatchParentAttribute))
                    {
                        hasMatchParentAttribute = true;
                        matchParentAttribute = (MatchParentAttribute) a;
                        break;
                    }
                }

                if (hasMatchParentAttribute)
                {
                    var parentProperties = parent.GetType().GetProperties();
                    object toMatch = null;

                    foreach (var pp in parentProperties)
                    {
                        if (pp.Name == matchParentAttribute.ParentPropertyName && pp.PropertyType == p.PropertyType)
                        {
                            toMatch = pp.GetValue(parent);
                        }
                    }

                    // The property is written even when no parent property matched by name and
                    // type, getting null, or the default for a value type. A marked property
                    // without a setter makes SetValue throw.
                    p.SetValue(self, toMatch);
                }
            }
        }

        /// <summary>
        /// Takes the variable by ref so it can be set to null after Dispose, which means the
        /// caller's variable must be declared as IDisposable. If Dispose throws, the exception is
        /// swallowed and the reference is kept.
        /// </summary>
        public static void SafeDispose(ref IDisposable disposable)
        {
            try
            {
                disposable?.Dispose();
                disposable = null;
            }
            catch
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Builds a UTF-8 request body with the application/json media type, using the same default
        /// Json.NET settings as ToJson.
        /// </summary>
        public static StringContent AsJson(this object o)
            => new StringContent(JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json");

        #endregion
    }
}
