using System.Collections;

namespace Quaretix.InShop.Misc.LockTypes
{
	public class LockHashTables
	{
		private int _tablesCount = -1;
		private LockHashTable[] _tables = null;

		public LockHashTables(int CountItems, int CountItemsInPart)
		{
			int tc = -1;
			if (CountItems != -1 && CountItemsInPart != -1)
			{
				try
				{
					tc = CountItems / CountItemsInPart;
				}
				catch
				{
				}
			}
			if (tc <= 0)
			{
				_tablesCount = -1;
				_tables = new LockHashTable[1];
				_tables[0] = new LockHashTable();
			}
			else
			{
				_tablesCount = tc;
				_tables = new LockHashTable[_tablesCount];
				for (int Cnt = 0; Cnt < _tablesCount; Cnt++)
				{
					_tables[Cnt] = new LockHashTable();
				}
			}
		}

		public Hashtable Clone()
		{
			if (_tablesCount == -1)
			{
				return _tables[0].Clone();
			}
			else
			{
				Hashtable fh = _tables[0].Clone();
				for (int Cnt = 1; Cnt < _tablesCount; Cnt++)
				{
					Hashtable sh = _tables[Cnt].Clone();
					foreach (DictionaryEntry de in sh)
					{
						fh.Add(de.Key, de.Value);
					}
				}
				return fh;
			}
		}

		/// <summary>
		/// Clone table keys
		/// </summary>
		/// <returns></returns>
		public ArrayList CloneKeys()
		{
			if (_tablesCount == -1)
			{
				return _tables[0].CloneKeys();
			}
			else
			{
				ArrayList fh = _tables[0].CloneKeys();

				for (int idx = 1; idx < _tablesCount; idx++)
				{
					fh.AddRange(_tables[idx].CloneKeys());
				}
				return fh;
			}
		}

		/// <summary>
		/// Clear
		/// </summary>
		public void Clear()
		{
			if (_tablesCount == -1)
			{
				_tables[0].Clear();
			}
			else
			{
				for (int idx = 0; idx < _tablesCount; idx++)
				{
					_tables[idx].Clear();
				}
			}
		}

		/// <summary>
		/// Read item
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object Read(object key)
		{
			if (_tablesCount == -1)
			{
				return _tables[0].Read(key);
			}
			else
			{
				return _tables[HashIndex(key)].Read(key);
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
			if (_tablesCount == -1)
			{
				return _tables[0].TryRead(key, ref timeout);
			}
			else
			{
				return _tables[HashIndex(key)].TryRead(key, ref timeout);
			}
		}

		/// <summary>
		/// Upgrade upgradable read lock to write lock and write specified item
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public object Upgrade(object key, object value)
		{
			if (_tablesCount == -1)
			{
				return _tables[0].Upgrade(key, value);
			}
			else
			{
				return _tables[HashIndex(key)].Upgrade(key, value);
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
			if (_tablesCount == -1)
			{
				return _tables[0].TryUpgrade(key, value, ref timeout);
			}
			else
			{
				return _tables[HashIndex(key)].TryUpgrade(key, value, ref timeout);
			}
		}

		/// <summary>
		/// Remove
		/// </summary>
		/// <param name="key"></param>
		/// <returns>removed val, null if not exists</returns>
		public object Remove(object key)
		{
			if (_tablesCount == -1)
			{
				return _tables[0].Remove(key);
			}
			else
			{
				return _tables[HashIndex(key)].Remove(key);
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
			if (_tablesCount == -1)
			{
				return _tables[0].TryRemove(key, ref timeout);
			}
			else
			{
				return _tables[HashIndex(key)].TryRemove(key, ref timeout);
			}
		}

		private int HashIndex(object key)
		{
			return (key.GetHashCode() & int.MaxValue) % _tablesCount;
		}
	}
}
