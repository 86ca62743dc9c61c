using System;
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockDateTime
	{
		private long _value;
		private long C_ms1;
		public LockDateTime()
		{
			_value = DateTime.MinValue.Ticks;
			C_ms1 = 0;
			C_ms1 = TimeSpan.TicksPerMillisecond;
		}
		public LockDateTime(long ticks)
		{
			_value = DateTime.MinValue.Ticks;
			C_ms1 = 0;
			C_ms1 = TimeSpan.TicksPerMillisecond;

			_value = ticks;
		}
		public LockDateTime(DateTime dt)
		{
			_value = DateTime.MinValue.Ticks;
			C_ms1 = 0;
			C_ms1 = TimeSpan.TicksPerMillisecond;
			_value = dt.Ticks;
		}

		public DateTime DateTime
		{
			get
			{
				return new DateTime(Interlocked.Read(ref _value));
			}
			set
			{
				_ = Interlocked.Exchange(ref _value, value.Ticks);
			}
		}

		public void Add(DateTime dt)
		{
			_ = Interlocked.Add(ref _value, dt.Ticks);
		}

		public void Sub(DateTime dt)
		{
			_ = Interlocked.Add(ref _value, dt.Ticks * -1);
		}

		public void AddHours(int hours)
		{
			_ = Interlocked.Add(ref _value, (long)hours * 60 * 60 * 1000 * C_ms1);
		}

		public void SubHours(int hours)
		{
			_ = Interlocked.Add(ref _value, (long)hours * 60 * 60 * 1000 * C_ms1 * -1);
		}

		public void AddMilliseconds(int milliseconds)
		{
			_ = Interlocked.Add(ref _value, milliseconds * C_ms1);
		}

		public void SubMilliseconds(int milliseconds)
		{
			_ = Interlocked.Add(ref _value, milliseconds * C_ms1 * -1);
		}

		public void AddTicks(long ticks)
		{
			_ = Interlocked.Add(ref _value, ticks);
		}

		public void SubTicks(long ticks)
		{
			_ = Interlocked.Add(ref _value, ticks * -1);
		}
	}
}
