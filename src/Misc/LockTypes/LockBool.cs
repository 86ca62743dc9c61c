/*
 * Keeps the flag as a long holding 0 or 1, so Interlocked can read and swap it atomically across
 * threads.
 */
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockBool
	{
		private long _value = 0;
		public LockBool()
		{
		}

		public LockBool(bool initValue)
		{
			if (initValue)
			{
				_value = 1;
			}
		}
		public bool Bool
		{
			get
			{
				return Interlocked.Read(ref _value) == 1;
			}
			set
			{
				if (value)
					Interlocked.Exchange(ref _value, 1);
				else
					Interlocked.Exchange(ref _value, 0);
			}
		}

		/// <summary>
		/// Returns the previous state, so among callers racing to set true only the first sees
		/// false.
		/// </summary>
		public bool Change(bool value)
		{
			if (value)
				return Interlocked.Exchange(ref _value, 1) == 1;
			else
				return Interlocked.Exchange(ref _value, 0) == 1;
		}
	}
}
