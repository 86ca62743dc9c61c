/*
 * A try-lock built on LockLong's counter: 0 means free, and TryLock claims it only by swapping 0
 * for 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class RunLock : LockLong
	{
		public bool TryLock()
		{
			long initialValue = Interlocked.CompareExchange(ref _value, 1, 0);
			return (initialValue == 0);				
		}

		public bool TryLock(int milliseconds)
		{
			DateTime start = DateTime.Now;
			while (!TryLock())
			{
				// Polls each millisecond against DateTime.Now, so the wait can run a little past
				// milliseconds.
				Thread.Sleep(1);
				if ((DateTime.Now - start).TotalMilliseconds > milliseconds)
					return false;
			}
			return true;
		}
		public async Task<bool> TryLockAsync(int milliseconds)
		{
			DateTime start = DateTime.Now;
			while (!TryLock())
			{
				await Task.Delay(1);
				TimeSpan elapsed = DateTime.Now - start;
				if (elapsed.TotalMilliseconds > milliseconds)
					return false; // Timeout reached
			}
			return true; // Successfully acquired the lock
		}

		public bool IsLocked()
		{
			return !IsZero();
		}

		public void Lock()
		{
			// Lock raises the count even when already held; Unlock lowers it only when it is not
			// zero.
			Inc();
		}

		public void Unlock()
		{
			if (IsLocked())
				Dec();
		}
	}
}
