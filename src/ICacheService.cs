/*
 * Declares the cache contract that services depend on: reads by key, writes with expiry, removal,
 * and a get-or-create that builds a missing item through an async factory. Get-or-create and Set
 * each come in two forms, one taking sliding and absolute minutes and one using the configured
 * defaults.
 */
using System;
using System.Threading.Tasks;

namespace GALREVAN.Framework.Services
{
    /// <summary>
    /// No type is bound to a key, so one key can be read as any TItem, and callers must agree on
    /// the type stored under it.
    /// </summary>
    public interface ICacheService
    {        
        /// <summary>
        /// GetOrCreate Item from the Cache Utilizing the Default Cache Settings.  Thread Safe.
        /// </summary>
        /// <typeparam name="TItem">The Type of Item to be Returned</typeparam>
        /// <param name="key">The name of the entry to look for, or add, in the cache</param>
        /// <param name="createEntry">Func that allows the retrieval of an entry if one is not cached for the passed key</param>
        Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry);



        /// <summary>
        /// GetOrCreate Item from the Cache Utilizing the Passed Expirations.  Thread Safe.
        /// </summary>
        /// <typeparam name="TItem">The Type of Item to be Returned</typeparam>
        /// <param name="key">The name of the entry to look for, or add, in the cache</param>
        /// <param name="createEntry">Func that allows the retrieval of an entry if one is not cached for the passed key</param>
        /// <param name="cacheSlidingExpiration">Sliding Expiration in Minutes</param>
        /// <param name="cacheAbsoluteExpiration">Absolute Expiration in Minutes</param>
        Task<TItem> GetOrCreate<TItem>(string key, Func<Task<TItem>> createEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration);

        /// <summary>
        /// Retrieves an entry from the cache.  Null if it does not Exist.
        /// </summary>
        /// <typeparam name="TItem">The Type of Item to be Returned</typeparam>
        /// <param name="key">The name of the entry to get in the cache</param>
        /// <returns>The Cached Item, or Null</returns>
        TItem  Get<TItem>(string key);


        /// <summary>
        /// Adds or Updates an item in the cache Utilizing the Default Cache Setting
        /// </summary>
        /// <typeparam name="TItem">The Type of Item to be Added or Updated in the Cache</typeparam>
        /// <param name="key">The name of the entry to be added or updated</param>
        /// <param name="cacheEntry">The Item to be Cached</param>        
        void Set<TItem>(string key, TItem cacheEntry);

        /// <summary>
        /// Adds or Updates an item in the cache Utilizing the Passed Cache Setting
        /// </summary>
        /// <typeparam name="TItem">The Type of Item to be Added or Updated in the Cache</typeparam>
        /// <param name="key">The name of the entry to be added or updated</param>
        /// <param name="cacheEntry">The Item to be Cached</param>        
        /// <param name="cacheSlidingExpiration">Sliding Expiration in Minutes</param>
        /// <param name="cacheAbsoluteExpiration">Absolute Expiration in Minutes</param>
        void Set<TItem>(string key, TItem cacheEntry, int cacheSlidingExpiration, int cacheAbsoluteExpiration);

        /// <summary>
        /// Removes the given entry from the cache
        /// </summary>
        /// <param name="key">The name of the entry to remove</param>
        void Remove(string key);
    }
}
