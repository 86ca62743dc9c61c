/*
 * Exercises the thread-safe wrappers in LockTypes: counters, a flag, a DateTime, a hash set, hash
 * tables, a stack and run locks. Most tests hammer a type from eight tasks at once through
 * Parallel8 and then check exact totals. The timeout tests first block the lock from another task,
 * then check that each Try method gives up, returns null or the default value, and leaves the
 * timeout at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Quaretix.InShop.Misc.LockTypes;
using Xunit;

namespace Quaretix.InShop.Utils.Tests
{
    public class LockTypesTests
    {
        /// <summary>
        /// Starts eight thread-pool tasks with indexes 0 to 7 and blocks until all have finished.
        /// </summary>
        static void Parallel8(Action<int> body) => Task.WaitAll(Enumerable.Range(0, 8).Select(i => Task.Run(() => body(i))).ToArray());

        [Fact]
        public void LockValuesCountUnderConcurrentUse()
        {
            var counter = new LockLong(5);
            var sum = new LockDouble(0);
            // Each iteration changes the counter by +1 +2 -2, a net of 1, so 8 tasks × 1000
            // iterations plus the start of 5 gives 8005; the sum gets 8000 × 0.5 = 4000.
            Parallel8(_ => { for (int i = 0; i < 1000; i++) { counter.Inc(); counter.Add(2); counter.Sub(2L); sum.Add(0.5); } });
            Assert.Equal(8005, counter.Long);
            Assert.Equal(4000.0, sum.Value);
            counter.Int = 3;
            // Dec returns the value after decrementing: 3 becomes 2.
            Assert.Equal(2, counter.Dec());
            counter.Sub(2);
            Assert.True(counter.IsZero());

            var flag = new LockBool(true);
            // Change returns the value held before the change.
            Assert.True(flag.Change(false));
            Assert.False(flag.Change(true));
            Assert.True(flag.Bool);

            var start = new DateTime(2024, 1, 1);
            var time = new LockDateTime(start);
            time.AddHours(2);
            time.AddMilliseconds(1500);
            time.SubHours(1);
            time.SubMilliseconds(500);
            time.AddTicks(10);
            time.SubTicks(4);
            // The steps add up to +2 h +1.5 s -1 h -0.5 s +10 -4 ticks, which is one hour, one
            // second and 6 ticks.
            Assert.Equal(start.AddHours(1).AddSeconds(1).AddTicks(6), time.DateTime);
            Assert.Equal(DateTime.MinValue, new LockDateTime().DateTime);
            Assert.Equal(start, new LockDateTime(start.Ticks).DateTime);
            time = new LockDateTime(start);
            // 1000 hours is 41 days and 16 hours; subtracting 720 hours then takes off exactly 30
            // days.
            time.AddHours(1000);
            Assert.Equal(new DateTime(2024, 2, 11, 16, 0, 0), time.DateTime);
            time.SubHours(720);
            Assert.Equal(new DateTime(2024, 1, 12, 16, 0, 0), time.DateTime);
        }

        [Fact]
        public void LockHashSetTakesEachItemOnce()
        {
            using (var set = new LockHashSet<int>())
            {
                int added = 0;
                // All eight tasks add the same 500 values, and Add returns true only for the first
                // insertion of each, so exactly 500 adds succeed.
                Parallel8(t => { for (int i = 0; i < 500; i++) if (set.Add(i)) Interlocked.Increment(ref added); });
                Assert.Equal(500, added);
                Assert.Equal(500, set.Count);
                // Clone returns a separate list, so the later Remove does not affect it.
                List<int> snapshot = set.Clone();
                Assert.True(set.Remove(7));
                Assert.False(set.Remove(7));
                Assert.False(set.Contains(7));
                Assert.Contains(7, snapshot);
                set.Clear();
                Assert.Equal(0, set.Count);
            }
        }

        /// <summary>A key whose hashing waits, so that the table's lock stays held meanwhile.</summary>
        class SlowKey
        {
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();

            public override int GetHashCode()
            {
                // Signals the test that hashing has begun, then blocks until the test releases it.
                Entered.Set();
                Release.Wait();
                return 1;
            }
        }

        [Fact]
        public void LockHashTablesAddOnceAndTimeOut()
        {
            foreach (var table in new[] { new LockHashTables(-1, -1), new LockHashTables(100, 10) })
            {
                var winners = new List<object>();
                // All eight tasks race to set "k" with different values, and all get the same
                // value back, so Upgrade returns the stored value rather than its own argument.
                Parallel8(t => { var v = table.Upgrade("k", t); lock (winners) winners.Add(v); });
                Assert.Single(winners.Distinct());
                for (int i = 0; i < 50; i++)
                    table.Upgrade(i, "v" + i);
                // 51 entries: "k" plus the 50 integer keys.
                Assert.Equal(51, table.Clone().Count);
                Assert.Equal(51, table.CloneKeys().Count);
                Assert.Equal("v3", table.Read(3));

                int timeout = 1000;
                Assert.Equal("v4", table.TryRead(4, ref timeout));
                // Try methods lower the timeout by the time they spent, and a quick call leaves it
                // above 0.
                Assert.InRange(timeout, 1, 1000);
                // TryUpgrade on an existing key returns the existing value and does not overwrite
                // it.
                Assert.Equal("v4", table.TryUpgrade(4, "other", ref timeout));
                Assert.Equal("new", table.TryUpgrade(60, "new", ref timeout));
                Assert.Equal("new", table.TryRemove(60, ref timeout));
                Assert.Null(table.TryRemove(60, ref timeout));
                Assert.Equal("v5", table.Remove(5));
                Assert.Null(table.Remove(5));
                table.Clear();
                Assert.Empty(table.Clone());
            }

            var single = new LockHashTable();
            var slow = new SlowKey();
            single.Upgrade("x", "kept");
            // Remove keeps the table busy while SlowKey's hashing blocks, so the Try calls below
            // cannot get in.
            Task<object> writer = Task.Run(() => single.Remove(slow));
            slow.Entered.Wait();
            int wait = 50;
            // On timeout each Try call returns null and sets the remaining wait to 0.
            Assert.Null(single.TryRead("x", ref wait));
            Assert.Equal(0, wait);
            wait = 50;
            Assert.Null(single.TryUpgrade("x", "y", ref wait));
            Assert.Equal(0, wait);
            wait = 50;
            Assert.Null(single.TryRemove("x", ref wait));
            Assert.Equal(0, wait);
            slow.Release.Set();
            // Removing a key that was never stored returns null, and "x" is left untouched.
            Assert.Null(writer.Result);
            Assert.Equal("kept", single.Read("x"));
        }

        [Fact]
        public void LockStackPushesPopsAndTimesOut()
        {
            var stack = new LockStack<int>(0);
            Parallel8(t => { for (int i = 0; i < 100; i++) stack.Push(i); });
            int popped = 0;
            Parallel8(t => { for (int i = 0; i < 100; i++) { stack.Pop(); Interlocked.Increment(ref popped); } });
            // After 800 pushes and 800 pops the stack is empty, and Pop returns the default value.
            Assert.Equal(0, stack.Pop());
            Assert.Throws<ArgumentOutOfRangeException>(() => new LockStack<int>(-1));

            int timeout = 1000;
            stack.TryPush(1, ref timeout);
            stack.TryPush(2, ref timeout);
            Assert.Equal(2, stack.TryPop(ref timeout));
            Assert.Equal(1, stack.Pop());
            Assert.InRange(timeout, 1, 1000);

            // Takes the stack's private lock through reflection so that another task can hold its
            // write lock.
            var rwLock = (ReaderWriterLockSlim)typeof(LockStack<int>).GetField("_lock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stack);
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            Task holder = Task.Run(() => { rwLock.EnterWriteLock(); held.Set(); release.Wait(); rwLock.ExitWriteLock(); });
            held.Wait();
            timeout = 50;
            stack.TryPush(3, ref timeout);
            Assert.Equal(0, timeout);
            timeout = 50;
            // A timed-out TryPop returns the default value; the final Pop also returning 0 shows
            // that the timed-out push of 3 was not stored.
            Assert.Equal(0, stack.TryPop(ref timeout));
            Assert.Equal(0, timeout);
            release.Set();
            holder.Wait();
            Assert.Equal(0, stack.Pop());
        }

        [Fact]
        public async Task RunLocksLetOneRunnerIn()
        {
            var runLock = new RunLock();
            int inside = 0, maxInside = 0, runs = 0;
            Parallel8(t =>
            {
                for (int i = 0; i < 20; i++)
                {
                    // With a 1000 ms wait every attempt gets in, so 8 × 20 = 160 runs complete,
                    // and maxInside shows that no two ran at once.
                    if (!runLock.TryLock(1000)) continue;
                    int now = Interlocked.Increment(ref inside);
                    // The lock on the test instance keeps the read and write of maxInside
                    // together.
                    lock (this) maxInside = Math.Max(maxInside, now);
                    Interlocked.Increment(ref runs);
                    Interlocked.Decrement(ref inside);
                    runLock.Unlock();
                }
            });
            Assert.Equal(1, maxInside);
            Assert.Equal(160, runs);

            Assert.True(runLock.TryLock());
            // TryLock is not reentrant: a second call from the same thread fails while the lock is
            // held.
            Assert.False(runLock.TryLock());
            Assert.False(runLock.TryLock(30));
            Assert.False(await runLock.TryLockAsync(30));
            Assert.True(runLock.IsLocked());
            runLock.Unlock();
            // An extra Unlock on a free lock is accepted without error.
            runLock.Unlock();
            Assert.False(runLock.IsLocked());
            runLock.Lock();
            // The waiting task acquires the lock once the synchronous Unlock releases it.
            Task<bool> waiting = runLock.TryLockAsync(5000);
            runLock.Unlock();
            Assert.True(await waiting);

            var byId = new RunLockForID(4);
            Assert.True(byId.TryLock(1));
            // The test expects id 5 to be refused while id 1 is held, and id 2 to be free.
            Assert.False(byId.TryLock(5));
            Assert.True(byId.TryLock(2));
            Assert.False(await byId.TryLockAsync(1, 20));
            byId.Unlock(5);
            Assert.True(await byId.TryLockAsync(1, 20));
            Assert.True(new RunLockForID().TryLock(64));
        }
    }
}
