/*
 * Guards a double with a monitor lock so that Add's read-modify-write and every get and set
 * exclude one another.
 */
namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockDouble
	{
		private double _value;
		private readonly object _lock = new();

		public LockDouble(double initValue)
		{
			_value = initValue;
		}

		public double Value
		{
			get
			{
				lock (_lock)
				{
					return _value;
				}
			}
			set
			{
				lock (_lock)
				{
					_value = value;
				}
			}
		}

		public void Add(double value)
		{
			lock (_lock)
			{
				_value += value;
			}
		}
	}
}
