/*
 * Holds a moment as its tick count in one long, so every read, write and shift is a single
 * Interlocked operation.
 */
using System;
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockDateTime
	{
		/// <summary>
		/// The parameterless constructor leaves this at DateTime.MinValue, which is 0 ticks.
		/// </summary>
		private long _value;
		private long _ticksPerMillisecond;
		public LockDateTime()
		{
			_value = DateTime.MinValue.Ticks;
			_ticksPerMillisecond = 0;
			_ticksPerMillisecond = TimeSpan.TicksPerMillisecond;
		}
		public LockDateTime(long ticks)
		{
			_value = DateTime.MinValue.Ticks;
			_ticksPerMillisecond = 0;
			_ticksPerMillisecond = TimeSpan.TicksPerMillisecond;

			_value = ticks;
		}
		public LockDateTime(DateTime dt)
		{
			_value = DateTime.MinValue.Ticks;
			_ticksPerMillisecond = 0;
			_ticksPerMillisecond = TimeSpan.TicksPerMillisecond;
			_value = dt.Ticks;
		}

		public DateTime DateTime
		{
			get
			{
				// Throws if the shifts have moved the ticks outside DateTime's range.
				return new DateTime(Interlocked.Read(ref _value));
			}
			set
			{
				_ = Interlocked.Exchange(ref _value, value.Ticks);
			}
		}

		/// <summary>
		/// Adds the argument's whole tick count, meaning its distance from DateTime.MinValue, not a
		/// time of day.
		/// </summary>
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
			// Hours are widened to long before multiplying, so 1 hour becomes 3,600,000 ms times
			// 10,000 ticks = 36,000,000,000 ticks without int overflow.
			_ = Interlocked.Add(ref _value, (long)hours * 60 * 60 * 1000 * _ticksPerMillisecond);
		}

		public void SubHours(int hours)
		{
			_ = Interlocked.Add(ref _value, (long)hours * 60 * 60 * 1000 * _ticksPerMillisecond * -1);
		}

		public void AddMilliseconds(int milliseconds)
		{
			_ = Interlocked.Add(ref _value, milliseconds * _ticksPerMillisecond);
		}

		public void SubMilliseconds(int milliseconds)
		{
			_ = Interlocked.Add(ref _value, milliseconds * _ticksPerMillisecond * -1);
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
