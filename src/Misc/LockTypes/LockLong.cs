/*
 * Wraps a long shared between threads, with every access going through Interlocked; the protected
 * field lets subclasses such as RunLock work on it directly.
 */
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockLong
	{
		protected long _value = 0;
		public LockLong()
		{
		}

		public LockLong(long initValue)
		{
			_value = initValue;
		}

		public long Long
		{
			get
			{
				return Interlocked.Read(ref _value);
			}
			set
			{
				_ = Interlocked.Exchange(ref _value, value);
			}
		}

		public int Int
		{
			get
			{
				// Truncates to the low 32 bits, so 4,294,967,297 reads as 1.
				return (int)Interlocked.Read(ref _value);
			}
			set
			{
				_ = Interlocked.Exchange(ref _value, value);
			}
		}

		public long Inc()
		{
			return Interlocked.Increment(ref _value);
		}

		public long Dec()
		{
			return Interlocked.Decrement(ref _value);
		}

		public void Add(long value)
		{
			Interlocked.Add(ref _value, value);
		}

		public void Add(int value)
		{
			_ = Interlocked.Add(ref _value, value);
		}

		public void Sub(long value)
		{
			_ = Interlocked.Add(ref _value, value * -1);
		}

		public void Sub(int value)
		{
			_ = Interlocked.Add(ref _value, value * -1);
		}

		public bool IsZero()
		{
			// CompareExchange of 0 with 0 never changes the value and serves only as an atomic
			// read.
			return Interlocked.CompareExchange(ref _value, 0, 0) == 0;
		}
	}
}
