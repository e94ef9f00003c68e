/*
 * Builds a container from appsettings.json and resolves the bound cache settings and both cache
 * services. For each cache it prints two GetOrCreate calls on one key with a counting factory,
 * then Set, Get, Remove and a final Get. The sync-API cache runs first and the async one second,
 * and they share one counter.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Services.Cache;
using GALREVAN.Framework.Services.Cache.Configs;

namespace GALREVAN.Framework.Services.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            // AddJsonFile is not marked optional, so startup throws if appsettings.json is missing
            // from the output directory.
            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json")
                .Build();

            // The configuration-bound registration puts CacheSettings into the container,
            // where the sync-API registration takes it from.
            var provider = new ServiceCollection()
                .RegisterCacheComponents(configuration)
                .RegisterCacheComponents()
                .BuildServiceProvider();

            var settings = provider.GetRequiredService<CacheSettings>();
            var runs = 0;
            // The lambda captures runs, so every factory invocation shows up in the printed count.
            Func<Task<string>> loadUser = () => { runs++; return Task.FromResult("Ada"); };

            var syncCache = provider.GetRequiredService<ICacheService>();
            Console.WriteLine($"Sync-API cache: sliding {settings.CacheSlidingExpiration} min, absolute {settings.CacheAbsoluteExpiration} min");
            // Interpolation holes are evaluated left to right, so runs is read only after both
            // awaited calls. A count of 1 means the second call was served from the cache.
            Console.WriteLine($"  GetOrCreate twice: {await syncCache.GetOrCreate("user", loadUser)}, {await syncCache.GetOrCreate("user", loadUser)}; factory ran {runs} time(s)");
            syncCache.Set("greeting", "hello");
            Console.WriteLine($"  Set then Get: {syncCache.Get<string>("greeting")}");
            syncCache.Remove("greeting");
            Console.WriteLine($"  Get after Remove: {syncCache.Get<string>("greeting") ?? "(none)"}");

            // Reset here so the async cache's count does not add onto the sync one.
            runs = 0;
            var asyncCache = provider.GetRequiredService<Cache.ICacheService>();
            Console.WriteLine($"Async cache: sliding {settings.CacheSlidingExpiration} min, absolute {settings.CacheAbsoluteExpiration} min");
            Console.WriteLine($"  GetOrCreate twice: {await asyncCache.GetOrCreate("user", loadUser)}, {await asyncCache.GetOrCreate("user", loadUser)}; factory ran {runs} time(s)");
            await asyncCache.Set("greeting", "hello");
            Console.WriteLine($"  Set then Get: {await asyncCache.Get<string>("greeting")}");
            await asyncCache.Remove("greeting");
            // await binds tighter than ??, so the "(none)" fallback applies to the awaited value
            // rather than to the task.
            Console.WriteLine($"  Get after Remove: {await asyncCache.Get<string>("greeting") ?? "(none)"}");
        }
    }
}
