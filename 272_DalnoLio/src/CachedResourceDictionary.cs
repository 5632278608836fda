using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DalnoLio
{
    /// <summary>
    /// Resource dictionary that reuses an already loaded dictionary with the same source instead of
    /// loading it again. Entries are weak references, so a collected dictionary gets loaded afresh.
    /// </summary>
    public class CachedResourceDictionary : ResourceDictionary
    {
        // Cache used to store references of resources.
        private static Dictionary<Uri, WeakReference> _cache;
        // Stores source path of a resource.
        private Uri _source;

        public CachedResourceDictionary()
        {
            _cache = _cache ?? new Dictionary<Uri, WeakReference>();
        }

        // Determines whether resource is already laded or not.
        // Also adds a resource to the cache if it is being loaded for the first time.
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (!_cache.ContainsKey(_source))
                {
                    // Add a resource to cache.
                    AddToCache();
                }
                else
                {
                    // Get a resource from the cache.
                    WeakReference wr = _cache[_source];
                    // If resource has been garbage collected, we need to add it again.
                    if (wr != null && wr.IsAlive)
                        MergedDictionaries.Add((ResourceDictionary)wr.Target);
                    else
                        AddToCache();
                }
            }
        }

        // Adding resource to cache.
        private void AddToCache()
        {
            // Setting the base Source loads the resources into this instance, which then becomes
            // the cached entry.
            base.Source = _source;
            // A dead entry for this source must be removed first, because Dictionary.Add throws on
            // a duplicate key.
            if (_cache.ContainsKey(_source))
                _cache.Remove(_source);
            // Pass target of base class ResourceDictionary as a weak reference.
            _cache.Add(_source, new WeakReference(this));
        }
    }
}
