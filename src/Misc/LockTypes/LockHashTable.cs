using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockHashTable
	{
		private readonly ReaderWriterLockSlim _rwLock = null;
		private readonly Hashtable _table = null;

		public LockHashTable()
		{
			_rwLock = new ReaderWriterLockSlim();
			_table = new Hashtable();
		}

		public Hashtable Clone()
		{
			_rwLock.EnterReadLock();
			try
			{
				return (Hashtable)_table.Clone();
			}
			finally
			{
				_rwLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Clone table keys
		/// </summary>
		/// <returns></returns>
		public ArrayList CloneKeys()
		{
			_rwLock.EnterReadLock();
			try
			{
				return new ArrayList(_table.Keys);
			}
			finally
			{
				_rwLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Clear
		/// </summary>
		public void Clear()
		{
			_rwLock.EnterWriteLock();
			try
			{
				_table.Clear();
			}
			finally
			{
				_rwLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Read item
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object Read(object key)
		{
			_rwLock.EnterReadLock();
			try
			{
				return _table[key];
			}
			finally
			{
				_rwLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Try read item
		/// </summary>
		/// <param name="key"></param>
		/// <param name="timeout"></param>
		/// <returns>null, if failed</returns>
		public object TryRead(object key, ref int timeout)
		{
			Stopwatch stopwatch = new();
			stopwatch.Restart();
			if (_rwLock.TryEnterReadLock(timeout))
			{
				try
				{
					return _table[key];
				}
				finally
				{
					_rwLock.ExitReadLock();

					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					timeout = timeout > milliseconds ? timeout - milliseconds : 0;
				}
			}
			else
			{
				timeout = 0;
				return null;
			}
		}

		/// <summary>
		/// Upgrade upgradable read lock to write lock and write specified item
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public object Upgrade(object key, object value)
		{
			_rwLock.EnterUpgradeableReadLock();
			try
			{
				// item already exists
				if (_table.Contains(key))
				{
					return _table[key];
				}

				_rwLock.EnterWriteLock();
				try
				{
					_table.Add(key, value);
					return value;
				}
				finally
				{
					_rwLock.ExitWriteLock();
				}
			}
			finally
			{
				_rwLock.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Upgrade upgradable read lock to write lock and write specified item
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="timeout"></param>
		/// <returns>null, if failed</returns>
		public object TryUpgrade(object key, object value, ref int timeout)
		{
			Stopwatch stopwatch = new();
			stopwatch.Restart();
			if (_rwLock.TryEnterUpgradeableReadLock(timeout))
			{
				try
				{
					// item already exists
					if (_table.Contains(key))
					{
						return _table[key];
					}
					// recalculate time
					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					stopwatch.Start();
					if (_rwLock.TryEnterWriteLock(timeout > milliseconds ? timeout - milliseconds : 0))
					{
						try
						{
							_table.Add(key, value);
							return value;
						}
						finally
						{
							_rwLock.ExitWriteLock();
						}
					}
				}
				finally
				{
					_rwLock.ExitUpgradeableReadLock();
					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					timeout = timeout > milliseconds ? timeout - milliseconds : 0;
				}
			}

			timeout = 0;
			return null;
		}

		/// <summary>
		/// Remove
		/// </summary>
		/// <param name="key"></param>
		/// <returns>removed val, null if not exists</returns>
		public object Remove(object key)
		{
			_rwLock.EnterWriteLock();
			try
			{
				object val = _table[key];
				if (val != null)
				{
					_table.Remove(key);
					return val;
				}
				return null;
			}
			finally
			{
				_rwLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Try Remove
		/// </summary>
		/// <param name="key"></param>
		/// <param name="timeout"></param>
		/// <returns>removed val, null if not exists or if failed</returns>
		public object TryRemove(object key, ref int timeout)
		{
			Stopwatch stopwatch = new();
			stopwatch.Restart();
			if (_rwLock.TryEnterWriteLock(timeout))
			{
				try
				{
					object val = _table[key];
					if (val != null)
					{
						_table.Remove(key);
						return val;
					}
					return null;
				}
				finally
				{
					_rwLock.ExitWriteLock();
					stopwatch.Stop();
					int milliseconds = Convert.ToInt32(stopwatch.Elapsed.TotalMilliseconds);
					timeout = timeout > milliseconds ? timeout - milliseconds : 0;
				}
			}
			else
			{
				timeout = 0;
				return null;
			}
		}
	}
}
