/*
 * Tests AsyncCache and AsyncSafeWrapper. The cache test counts loads per key and collects each
 * created resource. It checks that concurrent requests share one load, that eviction releases
 * resources, that failed loads are not kept and that heavy use does not deadlock, under both
 * values of the loader-thread-safety flag.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class AsyncTests
    {
        /// <summary>
        /// Records whether the cache released it, so the test can tell which entries were evicted.
        /// </summary>
        class Resource : IAsyncReleasable
        {
            public int Key;
            public bool Released;
            public Task ReleaseAsync() { Released = true; return Task.CompletedTask; }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CacheLoadsOnceEvictsLeastUsedAndReleases(bool loaderThreadSafe)
        {
            var loads = new ConcurrentDictionary<int, int>();
            var made = new ConcurrentBag<Resource>();
            var cache = new AsyncCache<int, Resource>(async key =>
            {
                // Counts each load. Only the very first load of a negative key throws, so the
                // second request for -1 succeeds.
                if (loads.AddOrUpdate(key, 1, (k, n) => n + 1) == 1 && key < 0)
                    throw new InvalidOperationException("first load fails");
                await Task.Delay(10);
                var r = new Resource { Key = key };
                made.Add(r);
                return r;
            }, 2, loaderThreadSafe);

            Resource[] first = await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => cache.GetAsync(0)));
            Assert.Single(first.Distinct());
            Assert.Equal(1, loads[0]);

            for (int key = 1; key <= 11; key++)
                await cache.GetAsync(key);
            await cache.GetAsync(0);
            Assert.False(made.Any(r => r.Released));

            await cache.GetAsync(12);
            // Nothing is released until the request for key 12, the thirteenth distinct key. Keys
            // 1 to 11, each asked for once, are then released, while key 0, asked for nine times,
            // stays cached as the same instance.
            Assert.Equal(Enumerable.Range(1, 11), made.Where(r => r.Released).Select(r => r.Key).OrderBy(k => k));
            Assert.Same(first[0], await cache.GetAsync(0));
            await cache.GetAsync(1);
            Assert.Equal(2, loads[1]);
            Assert.Equal(1, loads[12]);

            await Assert.ThrowsAsync<InvalidOperationException>(() => cache.GetAsync(-1));
            Assert.Equal(-1, (await cache.GetAsync(-1)).Key);

            // Many callers with every entry evicted: a load still pending is not awaited under the cache's lock.
            var busy = new AsyncCache<int, Resource>(async key => { await Task.Yield(); return new Resource { Key = key }; }, 0, loaderThreadSafe);
            Task all = Task.WhenAll(Enumerable.Range(0, 8).Select(worker => Task.Run(async () =>
            {
                var random = new Random(worker);
                for (int i = 0; i < 1000; i++)
                    await busy.GetAsync(random.Next(20));
            })));
            // WhenAny returns the finished task itself, so comparing it with all checks that every
            // worker ended before the ten-second delay.
            Assert.Same(all, await Task.WhenAny(all, Task.Delay(10000)));
        }

        [Fact]
        public void SafeWrapperReturnsAndRethrows()
        {
            Assert.Equal(42, AsyncSafeWrapper.Run(async () => { await Task.Delay(1); return 42; }));
            int done = 0;
            AsyncSafeWrapper.Run(async () => { await Task.Yield(); done = 1; });
            Assert.Equal(1, done);
            // Assert.Throws demands the exact type, so the exception must arrive unwrapped, not
            // inside an AggregateException, and with its message intact.
            var thrown = Assert.Throws<InvalidOperationException>(() => AsyncSafeWrapper.Run(async () => { await Task.Delay(1); throw new InvalidOperationException("boom"); }));
            Assert.Equal("boom", thrown.Message);
            Assert.Throws<ArgumentException>(() => AsyncSafeWrapper.Run<int>(() => throw new ArgumentException("sync")));
        }
    }
}
