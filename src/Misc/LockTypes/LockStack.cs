/*
 * An array-backed stack whose push and pop both take the write lock, so only one runs at a time;
 * the Try forms wait at most timeout milliseconds and write the time left back into it.
 */
using System;
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockStack<T>
	{
		private T[] s;
		/// <summary>
		/// Number of stored items, which is also the next free slot.
		/// </summary>
		private int currentStackIndex;
		private ReaderWriterLockSlim _lock = null;

		public LockStack(int N)
		{
			if (N < 0)
				throw new ArgumentOutOfRangeException("N");

			_lock = new ReaderWriterLockSlim();
			s = new T[N];
			currentStackIndex = 0;
		}

		public void Push(T x)
		{
			_lock.EnterWriteLock();
			try
			{
				// add capacity
				if (currentStackIndex + 1 >= s.Length)
				{
					// Grows when the next push would reach the last slot: with N = 4 the fourth
					// push sees 3 + 1 >= 4 and resizes to (4 + 1) * 2 = 10; with N = 0 the first
					// push resizes to 2.
					Array.Resize(ref s, (s.Length + 1) * 2);
				}
				s[currentStackIndex++] = x;
			}
			finally
			{
				if (_lock.IsWriteLockHeld)
					_lock.ExitWriteLock();
			}
		}

		public void TryPush(T x, ref int timeout)
		{
			System.Diagnostics.Stopwatch stopwatch = new();
			stopwatch.Restart();
			if (_lock.TryEnterWriteLock(timeout))
			{
				try
				{
					// add capacity
					if (currentStackIndex + 1 >= s.Length)
					{
						Array.Resize(ref s, (s.Length + 1) * 2);
					}
					s[currentStackIndex++] = x;
				}
				finally
				{
					if (_lock.IsWriteLockHeld)
						_lock.ExitWriteLock();

					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					timeout = timeout > milliseconds ? timeout - milliseconds : 0;
				}
			}
			else
			{
				// On timeout x is not pushed and timeout is set to 0.
				timeout = 0;
			}
		}

		public T Pop()
		{
			_lock.EnterWriteLock();
			try
			{
				// An empty stack returns default(T), the same as a stored default value.
				if (currentStackIndex == 0)
					return default(T);
				T x = s[--currentStackIndex];
				// Clears the freed slot so the array no longer references the popped item.
				s[currentStackIndex] = default(T);
				return x;
			}
			finally
			{
				if (_lock.IsWriteLockHeld)
					_lock.ExitWriteLock();
			}
		}

		public T TryPop(ref int timeout)
		{
			System.Diagnostics.Stopwatch stopwatch = new();
			stopwatch.Restart();
			if (_lock.TryEnterWriteLock(timeout))
			{
				try
				{
					if (currentStackIndex == 0)
						return default(T);
					T x = s[--currentStackIndex];
					s[currentStackIndex] = default(T);
					return x;
				}
				finally
				{
					if (_lock.IsWriteLockHeld)
						_lock.ExitWriteLock();

					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					timeout = timeout > milliseconds ? timeout - milliseconds : 0;
				}
			}
			else
			{
				timeout = 0;
				return default(T);
			}
		}
	}
}
