/*
 * Caches values by key in a private MemoryCache, with expiry in minutes taken either from passed
 * values or from the CacheSettings given at construction. The get-or-create path checks the cache,
 * then waits on a per-key semaphore and checks again, so one caller runs the factory while the
 * others wait and then read its result. Set is the only place entries are written. The shorter
 * overloads pass the settings values, and Get and Remove go straight to the MemoryCache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Services.Cache.Configs;

namespace GALREVAN.Framework.Services
{
    public class InMemoryCacheService : ICacheService
    {
        private readonly MemoryCache _cache;
        private readonly CacheSettings _cacheSettings;
        /// <summary>
        /// Holds one single-slot semaphore per key whose miss is being filled; GetOrAdd makes
        /// concurrent callers of the same key share one semaphore.
        /// </summary>
        private ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object,SemaphoreSlim>();
        public InMemoryCacheService(CacheSettings cacheSettings)
        {
            _cache = new MemoryCache(new MemoryCacheOptions());
            _cacheSettings = cacheSettings;            
        }

        public async Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry)
        {            
            return await GetOrCreate(key, createEntry, _cacheSettings.CacheSlidingExpiration, _cacheSettings.CacheAbsoluteExpiration);            
        }
  
        public async Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration)
        {            
            // No entry under the key counts as a miss, and so does a stored value of another type.
            if (!_cache.TryGetValue(key, out TItem cacheEntry))
            {         
                SemaphoreSlim mylock = _locks.GetOrAdd(key, k => new SemaphoreSlim(1, 1));

                await mylock.WaitAsync();

                try
                {
                    // Second check: a caller that waited while another built the entry finds it
                    // here, so when two callers miss on the same key only the first runs
                    // createEntry.
                    if (!_cache.TryGetValue(key, out cacheEntry))
                    {                        
                        cacheEntry = await createEntry();
                        if(cacheEntry == null)
                        {
                            // A null result is returned without being cached, so the next call for
                            // this key runs createEntry again.
                            return default; // things like a null string would break ok logic
                        }
                        Set(key, cacheEntry, cacheSlidingExpiration, cacheAbsoluteExpiration);                        
                    }
                }
                finally
                {
                    // Released in finally so that a throwing createEntry does not leave the key
                    // locked for later callers.
                    mylock.Release();
                    _locks.TryRemove(new KeyValuePair<object, SemaphoreSlim>(key, mylock));
                }
            }            
            return cacheEntry;
        }

        public TItem Get<TItem>(string key)
        {            
            if (_cache.TryGetValue(key, out TItem entry))
            {                
                return entry;
            }
            return default;
        }

        public void Set<TItem>(string key, TItem cacheEntry)
        {
            Set<TItem>(key, cacheEntry, _cacheSettings.CacheSlidingExpiration, _cacheSettings.CacheAbsoluteExpiration);
        }

        public void Set<TItem>(string key, TItem cacheEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration)
        {                             
            // For example, sliding 5 and absolute 60 drops the entry after 5 minutes without a
            // read, and never later than 60 minutes after this call; zero or negative minutes make
            // these setters throw.
            var cacheEntryOptions = new MemoryCacheEntryOptions()
                .SetSlidingExpiration(TimeSpan.FromMinutes(cacheSlidingExpiration))
                .SetAbsoluteExpiration(TimeSpan.FromMinutes(cacheAbsoluteExpiration));

            // Replaces any entry already under the key, together with its expiry.
            _cache.Set(key, cacheEntry, cacheEntryOptions);            
        }

        public void Remove(string key)
        {
            _cache.Remove(key);
        }
    }
}
