/*
 * Loads XAML resource dictionaries once per source URI and shares them between instances. A static
 * map links each URI to a weak reference to the dictionary that first loaded it. Setting Source on
 * a later instance merges that dictionary if it is still alive. Otherwise the instance loads the
 * URI itself and becomes the cached entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace JalroTra
{
    public class CachedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Shared by every instance. The references are weak, so a cached dictionary can still be
        /// collected once nothing else holds it.
        /// </summary>
        private static Dictionary<Uri, WeakReference> _cache;
        private Uri _source;

        public CachedResourceDictionary()
        {
            if (_cache == null)
                _cache = new Dictionary<Uri, WeakReference>();
        }

        public new Uri Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
                // Example: two instances get the same URI. The first loads it through base.Source;
                // the second finds a live entry and merges the first one instead of parsing again.
                if (!_cache.ContainsKey(_source))
                {
                    AddToCache();
                }
                else
                {
                    var weakRef = _cache[_source];
                    if (weakRef != null && weakRef.IsAlive)
                    {
                        MergedDictionaries.Add((ResourceDictionary)weakRef.Target);
                    }
                    else
                    {
                        AddToCache();
                    }
                }
            }
        }

        private void AddToCache()
        {
            base.Source = _source;
            // A dead entry for this URI may still be present, and Dictionary.Add throws on a
            // duplicate key, so the old entry is removed first.
            if (_cache.ContainsKey(_source))
            {
                _cache.Remove(_source);
            }
            _cache.Add(_source, new WeakReference(this, false));
        }
    }
}
