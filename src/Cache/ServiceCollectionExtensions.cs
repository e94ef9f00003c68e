/*
 * Binds the CacheSettings configuration section and registers it, with InMemoryCacheService as the
 * ICacheService, as singletons, so every consumer shares one cache and its lock table.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Services.Cache.Configs;

namespace GALREVAN.Framework.Services.Cache
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services, IConfiguration configuration)
        {
            var cacheSettings = configuration.GetSection("CacheSettings").Get<CacheSettings>();
            // Without a CacheSettings section, entries get one minute sliding and five minutes
            // absolute expiry.
            if (cacheSettings is null) cacheSettings = new CacheSettings
                {
                    CacheAbsoluteExpiration = 5,
                    CacheSlidingExpiration = 1
                };
            
            services.AddSingleton(typeof(CacheSettings), cacheSettings);
            services.AddSingleton<ICacheService, InMemoryCacheService>();
            return services;
        }
    }
}
