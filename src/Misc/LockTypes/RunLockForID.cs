/*
 * Spreads IDs over a fixed array of RunLocks picked by ID modulo the range, 64 by default, so IDs
 * with equal remainders share a lock; for example 5 and 69 both use slot 5.
 */
using System.Threading.Tasks;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class RunLockForID
	{
		private short _range;
		private RunLock[] _locks;

		public RunLockForID()
			: this(64)
		{
		}
		public RunLockForID(short range)
		{
			_range = range;
			_locks = new RunLock[range];
			for (int i = 0; i < range; i++)
				_locks[i] = new RunLock();
		}

		public bool TryLock(long ID)
		{
			short index = (short)(ID % _range);
			return _locks[index].TryLock();
		}
		public async Task<bool> TryLockAsync(long ID, int milliseconds)
		{
			short index = (short)(ID % _range);
			return await _locks[index].TryLockAsync(milliseconds);
		}

		public void Unlock(long ID)
		{
			short index = (short)(ID % _range);
			_locks[index].Unlock();
		}
	}
}
