/*
 * xUnit tests that build a container from in-memory configuration through both cache registrations
 * and check the sync-API and async caches side by side. Each cache gets its own key names, so
 * entries in one cannot sway assertions on the other. The tests cover settings binding and its 1/5
 * fallback, factory runs on a miss only, one run under concurrent misses, and null results left
 * uncached. They also cover a type mismatch read as a miss, replacement on Set, rejection of zero
 * minutes and a Remove limited to its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Services.Cache;
using GALREVAN.Framework.Services.Cache.Configs;
using Xunit;

namespace GALREVAN.Framework.Services.Tests
{
    // ICacheService is the sync-API cache of src/, Cache.ICacheService the async one of src/Cache/.
    public class CacheServiceTests
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own provider and no
        /// entries carry over. The values 10 and 60 are the minutes the binding test expects back.
        /// </summary>
        private readonly IServiceProvider _provider = Build(new Dictionary<string, string>
        {
            ["CacheSettings:CacheSlidingExpiration"] = "10",
            ["CacheSettings:CacheAbsoluteExpiration"] = "60"
        });

        private ICacheService SyncCache => _provider.GetRequiredService<ICacheService>();

        private Cache.ICacheService AsyncCache => _provider.GetRequiredService<Cache.ICacheService>();

        // Joins both caches the way a back end does: the configuration-bound registration, then the sync one.
        private static IServiceProvider Build(Dictionary<string, string> settings)
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
            return new ServiceCollection()
                .RegisterCacheComponents(configuration)
                .RegisterCacheComponents()
                .BuildServiceProvider();
        }

        [Fact]
        public void ConfigurationRegistration_BindsCacheSettingsSection()
        {
            var settings = _provider.GetRequiredService<CacheSettings>();

            Assert.Equal(10, settings.CacheSlidingExpiration);
            Assert.Equal(60, settings.CacheAbsoluteExpiration);
            Assert.IsType<Cache.InMemoryCacheService>(AsyncCache);
        }

        [Fact]
        public void ConfigurationRegistration_WithoutSection_FallsBackToSliding1Absolute5()
        {
            // An empty dictionary means there is no CacheSettings section, so this reads the
            // fallback values.
            var settings = Build(new Dictionary<string, string>()).GetRequiredService<CacheSettings>();

            Assert.Equal(1, settings.CacheSlidingExpiration);
            Assert.Equal(5, settings.CacheAbsoluteExpiration);
        }

        [Fact]
        public void SyncRegistration_RunsWithCacheSettingsTheCallerRegistered()
        {
            // No configuration is involved here; the settings reach the sync registration only
            // through this AddSingleton.
            var cache = new ServiceCollection()
                .AddSingleton(new CacheSettings { CacheSlidingExpiration = 0, CacheAbsoluteExpiration = 0 })
                .RegisterCacheComponents()
                .BuildServiceProvider()
                .GetRequiredService<ICacheService>();

            // Zero minutes come from the caller's settings, so the default Set refuses them.
            Assert.Throws<ArgumentOutOfRangeException>(() => cache.Set("key", "value"));
        }

        [Fact]
        public async Task GetOrCreate_RunsFactoryOnMissOnly()
        {
            var runs = 0;
            Func<Task<string>> create = () => { runs++; return Task.FromResult("value"); };

            Assert.Equal("value", await SyncCache.GetOrCreate("sync", create));
            Assert.Equal("value", await SyncCache.GetOrCreate("sync", create));
            Assert.Equal("value", await AsyncCache.GetOrCreate("async", create, 5, 10));
            Assert.Equal("value", await AsyncCache.GetOrCreate("async", create));
            // Two keys and four calls give two runs, one per key. Each second call hit the cache,
            // whether the first call passed minutes 5 and 10 or used the defaults.
            Assert.Equal(2, runs);
        }

        [Fact]
        public async Task GetOrCreate_ConcurrentMissesRunFactoryOnce()
        {
            var runs = 0;
            // RunContinuationsAsynchronously keeps SetResult from running the awaiting
            // continuations inline on the test thread.
            var gate = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            Func<Task<string>> create = () => { runs++; return gate.Task; };

            // ToList starts all eight calls while gate is still pending, so none of them can find
            // a finished entry.
            var calls = Enumerable.Range(0, 4)
                .Select(_ => SyncCache.GetOrCreate("sync", create))
                .Concat(Enumerable.Range(0, 4).Select(_ => AsyncCache.GetOrCreate("async", create)))
                .ToList();
            gate.SetResult("value");

            Assert.All(await Task.WhenAll(calls), value => Assert.Equal("value", value));
            // Eight overlapping calls over two keys must yield exactly two factory runs, one per
            // key.
            Assert.Equal(2, runs);
        }

        [Fact]
        public async Task GetOrCreate_NullResultIsReturnedAndNotCached()
        {
            var runs = 0;
            Func<Task<string>> create = () => { runs++; return Task.FromResult<string>(null); };

            Assert.Null(await SyncCache.GetOrCreate("sync", create));
            Assert.Null(await SyncCache.GetOrCreate("sync", create));
            Assert.Null(await AsyncCache.GetOrCreate("async", create));
            Assert.Null(await AsyncCache.GetOrCreate("async", create));
            // Four calls give four runs. A null result is handed back but not stored, so each call
            // is a fresh miss.
            Assert.Equal(4, runs);
        }

        [Fact]
        public async Task ValueOfAnotherTypeReadsAsMiss()
        {
            SyncCache.Set("sync", "text");
            await AsyncCache.Set("async", "text");

            // A stored string read as int comes back as default 0 rather than throwing.
            Assert.Equal(0, SyncCache.Get<int>("sync"));
            Assert.Equal(0, await AsyncCache.Get<int>("async"));
            // The factory runs and its 7 is returned, so GetOrCreate also treats the string entry
            // as a miss.
            Assert.Equal(7, await SyncCache.GetOrCreate("sync", () => Task.FromResult(7)));
            Assert.Equal(7, await AsyncCache.GetOrCreate("async", () => Task.FromResult(7)));
        }

        [Fact]
        public async Task Set_ReplacesEntryThatGetReturns()
        {
            SyncCache.Set("sync", "old");
            // The second Set overwrites the first even though the two use different expiration
            // arguments.
            SyncCache.Set("sync", "new", 5, 10);
            await AsyncCache.Set("async", "old", 5, 10);
            await AsyncCache.Set("async", "new");

            Assert.Equal("new", SyncCache.Get<string>("sync"));
            Assert.Equal("new", await AsyncCache.Get<string>("async"));
            Assert.Null(SyncCache.Get<string>("missing"));
            Assert.Null(await AsyncCache.Get<string>("missing"));
        }

        [Fact]
        public async Task Set_ZeroMinutesThrow()
        {
            // Zero in either minute argument is rejected, tested in the first position on the sync
            // cache and the second on the async one.
            Assert.Throws<ArgumentOutOfRangeException>(() => SyncCache.Set("sync", "value", 0, 10));
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => AsyncCache.Set("async", "value", 5, 0));
        }

        [Fact]
        public async Task Remove_DropsOnlyThatKey()
        {
            SyncCache.Set("sync", "gone");
            SyncCache.Set("sync-other", "stays");
            await AsyncCache.Set("async", "gone");
            await AsyncCache.Set("async-other", "stays");

            SyncCache.Remove("sync");
            await AsyncCache.Remove("async");

            // The neighbouring keys, which differ only by a suffix, must survive the removal.
            Assert.Null(SyncCache.Get<string>("sync"));
            Assert.Equal("stays", SyncCache.Get<string>("sync-other"));
            Assert.Null(await AsyncCache.Get<string>("async"));
            Assert.Equal("stays", await AsyncCache.Get<string>("async-other"));
        }
    }
}
