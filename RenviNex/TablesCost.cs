/*
 * Keeps in-memory caches of values; each cache declares which table names make it stale, and a
 * store holds one cache per value type. When tables change, the store asks every cache to check
 * its list, and each matching cache invalidates itself once. Single caches load entries key by key
 * through a handler. Bulk caches load everything at once and, on invalidation, either reload at
 * once or wait for the next Fetch. Data sits in a ConcurrentDictionary that is replaced rather
 * than cleared.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using logger;
using RepGestionSQL;
using RenviNex.Replication;
using RepCommon;
using TemplateObjet;
using LoadResources;

namespace RenviNex
{

    public abstract class UCache
    {
        /// <summary>
        /// Table names are matched with the HashSet's default, case-sensitive string comparison.
        /// </summary>
        private readonly HashSet<string> _InvalidateOnTables = new HashSet<string>();
        public readonly string CacheName;
        public UCache(string cacheName, params string[] invalidateOnTables)
        {
            this.CacheName = cacheName;
            InvalidateOnTables(invalidateOnTables);
        }

        public void InvalidateOnTables(IEnumerable<string> tables)
        {
            if (tables != null)
                foreach (var t in tables)
                    _InvalidateOnTables.Add(t);
        }

        internal void TablesHasChanged(ContexteMetier ctx, IEnumerable<string> modifiedTables)
        {
            // Returns after the first matching table, so a cache is invalidated at most once per
            // change set. A null table list changes nothing.
            if (modifiedTables != null)
                foreach (var t in modifiedTables)
                    if (_InvalidateOnTables.Contains(t))
                    {
                        Invalidate(ctx);
                        return;
                    }
        }

        public abstract void Invalidate(ContexteMetier ctx);
    }

    public abstract class UCache<TK, TV> : UCache, IEnumerable<TV>
    {
        protected ConcurrentDictionary<TK, TV> _CacheData = new ConcurrentDictionary<TK, TV>();

        public UCache(string cacheName, params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
        }

        public override void Invalidate(ContexteMetier ctx)
        {
            // Swapping in a new dictionary instead of clearing it leaves enumerators already
            // running on the old contents undisturbed.
            _CacheData = new ConcurrentDictionary<TK, TV>();
        }

        public void Store(TK key, TV value)
        {
            if (key == null)
                throw new ArgumentNullException();

            // Upsert: an existing value for the key is replaced by the new one.
            _CacheData.AddOrUpdate(key, value, (TK k, TV o) => { return value; });
        }

        public abstract TV Fetch(ContexteMetier ctx, TK key);
        public virtual TV FetchIfExists(TK key)
        {
            // Never loads anything. An absent key gives default(TV), which cannot be told apart
            // from a stored default.
            if (_CacheData.TryGetValue(key, out TV res))
                return res;
            return default(TV);
        }

        public IEnumerator<TV> GetEnumerator()
        {
            return _CacheData.Values.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class USingleCache<TK,TV> : UCache<TK,TV>
    {
        public delegate TV FetchAndStoreHandler(ContexteMetier ctx, TK key);
        private readonly FetchAndStoreHandler _FetchHandler;

        public USingleCache(string cacheName, FetchAndStoreHandler fetchHandler, params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
            _FetchHandler = fetchHandler;
        }

        public void Invalidate(ContexteMetier ctx, TK key)
        {
            // A null key means the whole cache is invalidated.
            if (key != null)
                _CacheData.TryRemove(key, out TV removedItem);
            else
                Invalidate(ctx);
        }
        public override TV Fetch(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();

            // With no handler, every Fetch gives default(TV) and nothing is cached.
            if (_FetchHandler == null)
                return default(TV);
            // Loads only missing keys. Under concurrent first access, GetOrAdd may call the
            // handler more than once for a key and keep one result.
            return _CacheData.GetOrAdd(key, (TK k) => { return _FetchHandler(ctx, k); });
        }
    }

    public class UBulkCache<TK, TV> : UCache<TK, TV>
    {
        public delegate void FetchAllAndStoreHandler(ContexteMetier ctx, ConcurrentDictionary<TK, TV> data);

        private readonly FetchAllAndStoreHandler _FetchAllHandler;
        private bool _Prefetched = false;
        private bool _UpToDate = false;

        public UBulkCache(ContexteMetier ctx, bool prefetch, string cacheName, FetchAllAndStoreHandler fetchAllHandler, params string[] invalidateOnTables) : base(cacheName, invalidateOnTables)
        {
            // Prefetched caches reload immediately on invalidation; the others only empty
            // themselves and mark themselves stale.
            _Prefetched = prefetch;
            _FetchAllHandler = fetchAllHandler;

            // With a null ctx no initial load happens, and _UpToDate stays false, so the first
            // Fetch loads.
            if (ctx != null)
                Refresh(ctx);
        }

        public override void Invalidate(ContexteMetier ctx)
        {
            if (!_Prefetched)
            {
                base.Invalidate(ctx);
                _UpToDate = false;
            }
            else
                Refresh(ctx);
        }

        public void Refresh(ContexteMetier ctx)
        {
            try
            {
                // Loads into a new dictionary and swaps it in only on success. A failed load keeps
                // the previous data, while _UpToDate being false forces a retry on the next Fetch.
                ConcurrentDictionary<TK, TV> Tmp = new ConcurrentDictionary<TK, TV>();
                _FetchAllHandler(ctx, Tmp);
                _CacheData = Tmp;
                _UpToDate = true;
            }
            catch (Exception e)
            {
                _UpToDate = false;
                throw new LException(e, "Erreur au chargement du cache {0}", CacheName);
            }
        }

        public override TV Fetch(ContexteMetier ctx, TK key)
        {
            if (key == null)
                throw new ArgumentNullException();

            if (!_UpToDate)
                Refresh(ctx);

            {
                // A key missing after an up-to-date load returns default(TV) without triggering
                // another load.
                if (_CacheData.TryGetValue(key, out TV res))
                    return res;
                return default(TV);
            }
        }
    }


    public class UCacheStore
    {
        public bool Inconsistent { get; private set; }
        public delegate UCache<TK, TV> CreateUCacheHandler<TK, TV>();

        /// <summary>
        /// Keyed only by typeof(TV). Two caches with the same value type but different key types
        /// share one slot, and the as-casts below then yield null.
        /// </summary>
        private ConcurrentDictionary<Type, UCache> _Caches = new ConcurrentDictionary<Type, UCache>();

        public void InvalidateAll(ContexteMetier ctx, bool silentOnError = false)
        {
            List<Exception> errors = new List<Exception>();
            foreach (var ucache in _Caches.Values)
                try
                {
                    ucache.Invalidate(ctx);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }
            // Reflects only the latest InvalidateAll; table-based Invalidate leaves it unchanged.
            Inconsistent = errors.Count > 0;

            // Every cache is attempted before the collected errors are reported together.
            if (!silentOnError && errors.Count > 0)
                throw new AggregateException("Erreur à l'invalidation de certains caches", errors);
        }
        public void Invalidate(ContexteMetier ctx, IEnumerable<string> tables, bool silentOnError = false)
        {
            List<Exception> errors = new List<Exception>();
            foreach (var ucache in _Caches.Values)
                try
                {
                    ucache.TablesHasChanged(ctx, tables);
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }

            if (!silentOnError && errors.Count > 0)
                throw new AggregateException("Erreur au chargement des caches (prefetch)", errors);
        }

        public UCache<TK, TV> GetOrCreate<TK, TV>(CreateUCacheHandler<TK, TV> createCacheHandler)
        {
            // When a cache for TV already exists the handler's cache is not stored, though under a
            // race GetOrAdd may still call it and discard the result.
            return _Caches.GetOrAdd(typeof(TV), (Type k) => { return createCacheHandler(); }) as UCache<TK, TV>;
        }

        public UCache<TK, TV> GetOrCreateAndInvalidate<TK, TV>(ContexteMetier ctx, CreateUCacheHandler<TK, TV> createCacheHandler)
        {
            var Cache = _Caches.GetOrAdd(typeof(TV), (Type k) => { return createCacheHandler(); })
                    as UCache<TK, TV>;
            // Null when the slot holds a cache with a different key type, in which case nothing is
            // invalidated.
            if (Cache != null)
                Cache.Invalidate(ctx);
            return Cache;
        }

        public UCache<TK, TV> Get<TK, TV>()
        {
            if (_Caches.TryGetValue(typeof(TV), out UCache ucache))
                return ucache as UCache<TK, TV>;
            throw new LException("Type d'entrée de cache {0} non trouvé", typeof(TV));
        }

        public void Add<TK, TV>(UCache<TK, TV> cacheToAdd)
        {
            // A second cache for the same value type is refused rather than replacing the first.
            if (!_Caches.TryAdd(typeof(TV), cacheToAdd))
                throw new LException("Type d'entrée de cache {0} déjà existant", typeof(TV));
        }
    }
}
