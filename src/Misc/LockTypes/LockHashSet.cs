/*
 * Wraps a HashSet behind a ReaderWriterLockSlim so several threads can share it. Contains, Count
 * and Clone take the read lock and may run together, while Add, Remove and Clear take the write
 * lock and run alone. Clone hands back a List snapshot, so callers can enumerate without holding
 * the lock. The lock is the only disposable resource, so Dispose must come after every other call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Quaretix.InShop.Misc.LockTypes;

public class LockHashSet<T> : IDisposable
{
    /// <summary>
    /// Recursion is allowed, so a thread that already holds the lock may enter it again, for
    /// example to read while it holds the write lock.
    /// </summary>
    private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    private readonly HashSet<T> _hashSet = new HashSet<T>();
    public bool Add(T item)
    {
        _lock.EnterWriteLock();
        try
        {
            return _hashSet.Add(item);
        }
        finally
        {
            // The IsWriteLockHeld check means the exit runs only when this thread holds the lock.
            if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
        }
    }

    public void Clear()
    {
        _lock.EnterWriteLock();
        try
        {
            _hashSet.Clear();
        }
        finally
        {
            if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
        }
    }

    public bool Contains(T item)
    {
        _lock.EnterReadLock();
        try
        {
            return _hashSet.Contains(item);
        }
        finally
        {
            if (_lock.IsReadLockHeld) _lock.ExitReadLock();
        }
    }

    public bool Remove(T item)
    {
        _lock.EnterWriteLock();
        try
        {
            return _hashSet.Remove(item);
        }
        finally
        {
            if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
        }
    }

    public int Count
    {
        get
        {
            _lock.EnterReadLock();
            try
            {
                return _hashSet.Count;
            }
            finally
            {
                if (_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }
    }
    public List<T> Clone()
    {
        _lock.EnterReadLock();
        try
        {
            // ToList copies the set while the read lock is held, so later changes to the set do
            // not show in the returned list.
            return _hashSet.ToList();
        }
        finally
        {
            if (_lock.IsReadLockHeld) _lock.ExitReadLock();
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _lock?.Dispose();
        }
    }
    ~LockHashSet()
    {
        Dispose(false);
    }

}
