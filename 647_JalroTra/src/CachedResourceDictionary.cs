using System;
using System.Collections.Generic;
using System.Windows;

namespace JalroTra
{

    /// <summary>
    /// A ResourceDictionary that shares dictionaries by source URI through a static cache of weak
    /// references, so a source that is still loaded is merged in rather than loaded again.
    /// </summary>
    public class CachedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Static, so one cache serves every instance; weak references let a cached dictionary be
        /// collected once no instance holds it.
        /// </summary>
        private static Dictionary<Uri, WeakReference> _cache;
        private Uri _source;

        public CachedResourceDictionary()
        {
            if (_cache == null)
                _cache = new Dictionary<Uri, WeakReference>();
        }

        new public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;

                // If a dictionary with the same source has never been added before, add it to cache
                if (!_cache.ContainsKey(_source))
                {
                    AddToCache();
                }
                // Else the dictionary with the same source has been added before
                else
                {
                    WeakReference weakReference = _cache[_source];

                    // If weakReference has pointed to a dictionary, pass this dictionary as the merged dictionary
                    // so there is no need to create a new dictionary object
                    if (weakReference != null && weakReference.IsAlive)
                    {
                        // The live dictionary is reused as a merged child, and this instance's own
                        // base Source is left unset.
                        base.MergedDictionaries.Add((ResourceDictionary)weakReference.Target);
                    }
                    // Else weakReference was not pointed to any dictionary, create a new dictionary with the same source
                    // to replace the dictionary pointed by the weakReference
                    else
                    {
                        AddToCache();
                    }
                }
            }
        }

        private void AddToCache()
        {
            // Initialize the dictionary
            base.Source = _source;

            // A dead entry for the same source can still be present, and Dictionary.Add throws on
            // an existing key.
            if (_cache.ContainsKey(_source))
            {
                _cache.Remove(_source);
            }

            // Point weakReference to this dictionary's target
            _cache.Add(_source, new WeakReference(this));
        }
    }
}
