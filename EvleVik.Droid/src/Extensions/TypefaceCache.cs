/*
 * Provides one process-wide typeface cache keyed by string, created lazily as a dictionary-backed
 * default and replaceable through a setter. Callers store, look up and remove Typeface objects
 * through the interface. Replacing the shared cache clears the default instance's entries before
 * the swap.
 */
using Android.Graphics;
using System.Collections.Generic;

namespace EvleVik.Droid.Extensions
{

    public static class TypefaceCache
    {

        private static ITypefaceCache sharedCache;
        public static ITypefaceCache SharedCache
        {
            get
            {
                if (sharedCache is null)
                {
                    sharedCache = new DefaultTypefaceCache();
                }
                return sharedCache;
            }
            set
            {
                // Only a cache whose type is exactly DefaultTypefaceCache is purged, so a subclass
                // or custom implementation is swapped out untouched. Assigning null means the next
                // get creates a fresh default.
                if (sharedCache is not null && sharedCache.GetType() == typeof(DefaultTypefaceCache))
                {
                    ((DefaultTypefaceCache)sharedCache).PurgeCache();
                }
                sharedCache = value;
            }
        }
        
    }

    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);
        void RemoveTypeface(string key);
        Typeface RetrieveTypeface(string key);
    }

    internal class DefaultTypefaceCache : ITypefaceCache
    {
        private Dictionary<string, Typeface> cacheStore = new Dictionary<string, Typeface>();
        public void RemoveTypeface(string key)
        {
            // Null or empty keys are ignored rather than passed to the dictionary.
            if (!string.IsNullOrEmpty(key))
            {
                if (cacheStore.ContainsKey(key))
                {
                    cacheStore.Remove(key);
                }
            }
        }
        public Typeface RetrieveTypeface(string key)
        {
            Typeface cachedTypeface = null;
            // Returns null both for a missing key and for a null or empty key.
            if (!string.IsNullOrEmpty(key))
            {
                if (cacheStore.ContainsKey(key))
                {
                    cachedTypeface = cacheStore[key];
                }
            }
            return cachedTypeface;
        }
        public void StoreTypeface(string key, Typeface typeface)
        {
            // Only null is rejected here, so an empty key is stored, although RetrieveTypeface
            // returns null for it.
            if (key is not null)
            {
                // An existing key is overwritten, so storing twice keeps the latest typeface.
                if (cacheStore.ContainsKey(key))
                {
                    cacheStore[key] = typeface;
                }
                else
                {
                    cacheStore.Add(key, typeface);
                }
            }
        }

        public void PurgeCache()
        {
            cacheStore.Clear();
        }
    }
}
