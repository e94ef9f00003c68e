using System;
using System.Threading.Tasks;

namespace GALREVAN.Framework.Services.Cache
{
    public interface ICacheService
    {
        /// <summary>
        /// Get item from cache, if it doesnt exist in cache, execute 'createEntry'
        /// </summary>
        Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry);

        /// <summary>
        /// Get item from cache, if it doesnt exist in cache, execute 'createEntry'
        /// </summary>
        Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration);

        /// <summary>
        /// Get item from cache
        /// </summary>
        Task<TItem> Get<TItem>(string key);
        
        /// <summary>
        /// Set item in cache
        /// </summary>
        Task Set<TItem>(string key, TItem cacheEntry);

        /// <summary>
        /// Set item in cache with Sliding and Absolute Expiration settings
        /// </summary>
        Task Set<TItem>(string key, TItem cacheEntry, int cacheSlidingExpiration,int cacheAbsoluteExpiration);
        
        /// <summary>
        /// Remove item from cache
        /// </summary>
        Task Remove(string key);
    }
}
