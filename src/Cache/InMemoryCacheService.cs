/*
 * Keeps values in a process-local MemoryCache with sliding and absolute expiry in minutes, using
 * the injected CacheSettings when no times are passed. GetOrCreate checks the cache, then
 * serializes creation per key with a semaphore and checks again. As a result, concurrent callers
 * for a missing key normally run createEntry once and share the stored result.
 */
using Microsoft.Extensions.Caching.Memory;
using GALREVAN.Framework.Services.Cache.Configs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GALREVAN.Framework.Services.Cache
{
    public class InMemoryCacheService : ICacheService
    {        
        private readonly MemoryCache _cache;
        private readonly CacheSettings _cacheSettings;
        /// <summary>
        /// Holds one semaphore per key whose value is being created; it is added on a miss and
        /// removed once creation ends.
        /// </summary>
        private readonly ConcurrentDictionary<object, SemaphoreSlim> _locks =new ConcurrentDictionary<object, SemaphoreSlim>();

        public InMemoryCacheService(CacheSettings cacheSettings)
        {
            _cache = new MemoryCache(new MemoryCacheOptions());
            _cacheSettings = cacheSettings;
        }

        public virtual async Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry)
        {
            return await GetOrCreate(key, createEntry, _cacheSettings.CacheSlidingExpiration, _cacheSettings.CacheAbsoluteExpiration);
        }

        public virtual async Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration)
        {
            if (!_cache.TryGetValue(key, out TItem cacheEntry))
            {
                SemaphoreSlim mylock = _locks.GetOrAdd(key, k => new SemaphoreSlim(1, 1));
                await mylock.WaitAsync();
                try
                {
                    // Checked again under the lock because another caller may have stored the
                    // value while this one waited.
                    if (!_cache.TryGetValue(key, out cacheEntry))
                    {
                        cacheEntry = await createEntry();
                        // A null result is returned but never stored, so the next call runs
                        // createEntry again.
                        if(cacheEntry is null) return default;
                        await Set(key, cacheEntry, cacheSlidingExpiration, cacheAbsoluteExpiration);
                    }
                }
                finally
                {
                    mylock.Release();
                    // This overload removes the pair only if the key still maps to this same
                    // semaphore.
                    _locks.TryRemove(new KeyValuePair<object, SemaphoreSlim>(key, mylock));
                }
            }
            return cacheEntry;
        }

        public virtual async Task<TItem> Get<TItem>(string key)
        {
            // Task.Delay(0) returns an already completed task, so the lookup runs synchronously.
            await Task.Delay(0);
            return _cache.TryGetValue(key, out TItem value) ? value : default;
        }

        public virtual async Task Set<TItem>(string key, TItem cacheEntry)
        {
            await Set(key, cacheEntry, _cacheSettings.CacheSlidingExpiration, _cacheSettings.CacheAbsoluteExpiration);
        }
        
        public virtual async Task Set<TItem>(string key, TItem cacheEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration)
        {
            // With the defaults 1 and 5, an entry expires after one minute without being read, and
            // at the latest five minutes after being set.
            var cacheEntryOptions = new MemoryCacheEntryOptions()
               .SetSlidingExpiration(TimeSpan.FromMinutes(cacheSlidingExpiration))
               .SetAbsoluteExpiration(TimeSpan.FromMinutes(cacheAbsoluteExpiration));

            await Task.Delay(0);
            _cache.Set(key, cacheEntry, cacheEntryOptions);
        }

        public virtual async Task Remove(string key)
        {
            await Task.Delay(0);
            _cache.Remove(key);
        }
    }
}
