/*
 * Registers one container-wide in-memory cache implementation for ICacheService consumers.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Framework.Services
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterCacheComponents(this IServiceCollection services)
        {
            // Singleton lifetime means every resolution shares one instance; returning services
            // lets registration calls chain.
            return services.AddSingleton<ICacheService, InMemoryCacheService>();
        }
    }
}
