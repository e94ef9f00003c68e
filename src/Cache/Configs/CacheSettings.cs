/*
 * Holds default expiration times, which InMemoryCacheService reads as minutes.
 */
namespace GALREVAN.Framework.Services.Cache.Configs
{
    public class CacheSettings
    {
        public int CacheSlidingExpiration { get; set; }
    
        public int CacheAbsoluteExpiration { get; set; }
    }
}
