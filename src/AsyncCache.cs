using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class AsyncCache<TKey, TValue>
{
	// Maximum number of cached items
	private readonly int _maxSize;
	// Thread-safe dictionary storing cached tasks
	private readonly ConcurrentDictionary<TKey, Lazy<Task<TValue>>> _cache = new();
	// Linked list tracking usage order for eviction
	private readonly LinkedList<TKey> _usageOrder = new();
	// Semaphore slim for thread synchronization
	private readonly SemaphoreSlim _lock = new(1, 1);
	// Provides access to cache lock to ensure thread safety.
	public SemaphoreSlim Lock => _lock;
	private readonly bool _isLoaderThreadSafe;

	protected Func<TKey, Task<TValue>> Loader { get; set; }

	/// <summary>
	/// Initializes a new instance of the AsyncCache class
	/// </summary>
	/// <param name="loader">Async function to load values for cache miss</param>
	/// <param name="maxSize">Maximum number of items to keep in cache</param>
	public AsyncCache(Func<TKey, Task<TValue>> loader, int maxSize, bool isLoaderThreadSafe)
	{
		this.Loader = loader;
		this._maxSize = maxSize;
		this._isLoaderThreadSafe = isLoaderThreadSafe;				
	}
	/// <summary>
	/// Gets a value from cache or loads it if not present
	/// </summary>
	/// <param name="key">Cache key</param>
	/// <returns>The cached or loaded value</returns>
	public async Task<TValue> GetAsync(TKey key)
	{
		// Get existing task or create new one atomically
		var lazyTask = _cache.GetOrAdd(key, k => new Lazy<Task<TValue>>(() => callLoader(k)));
		// Wait for task completion; a failed load leaves the cache, so the next request loads again
		TValue value;
		try
		{
			value = await lazyTask.Value;
		}
		catch
		{
			((ICollection<KeyValuePair<TKey, Lazy<Task<TValue>>>>)_cache).Remove(new KeyValuePair<TKey, Lazy<Task<TValue>>>(key, lazyTask));
			throw;
		}
		// Update usage order
		await UpdateUsageOrderAsync(key);
		// Enforce cache size limit
		await EnforceSizeLimitAsync();

		return value;
	}

	private async Task<TValue> callLoader(TKey key)
	{
		if (_isLoaderThreadSafe)
			return await Loader(key);
		else
			await _lock.WaitAsync();
		try
		{			
			return await Loader(key);
		}
		finally
		{
			_lock.Release();
		}
	}


	/// <summary>
	/// Updates the usage order of keys
	/// </summary>
	private async Task UpdateUsageOrderAsync(TKey key)
	{
		await _lock.WaitAsync();
		try
		{
			_usageOrder.Remove(key);
			_usageOrder.AddFirst(key);
		}
		finally
		{
			_lock.Release();
		}
	}
	/// <summary>
	/// Enforces the maximum cache size by removing least recently used items
	/// </summary>
	private async Task EnforceSizeLimitAsync()
	{
		await _lock.WaitAsync();
		try
		{
			if (_usageOrder.Count > _maxSize + 10) // small tolerance to prevent frequent evictions
			{
				// Remove least recently used items
				while (_usageOrder.Count > _maxSize)
				{
					var lastKey = _usageOrder.Last.Value;
					_usageOrder.RemoveLast();					
					// A load still pending stays cached: it may wait for this lock, and its caller puts the key first when done
					if (_cache.TryGetValue(lastKey, out Lazy<Task<TValue>> pending) && pending.IsValueCreated && !pending.Value.IsCompleted)
						continue;
					// Check if key still in cache in case it was evicted
					if (_cache.TryRemove(lastKey, out Lazy<Task<TValue>> lazy))
					{
						// Check if the value is created before attempting to access it
						if (lazy.IsValueCreated)
						{
							// Dispose Value
							var value = await lazy.Value;
							if (value is IAsyncReleasable releasable)
							{
								await releasable.ReleaseAsync();
							}
						}
					}
					lazy = null;
				}
			}
		}
		finally
		{
			_lock.Release();
		}
	}
	/// <summary>
	/// Releases all cached items that implement IAsyncReleasable
	/// </summary>
	protected async Task ReleaseAllAsync()
	{
		foreach (var kvp in _cache)
		{
			var lazy = kvp.Value;
			// Check if the value is created before attempting to access it
			if (lazy.IsValueCreated)
			{
				// If it's IAsyncReleasable, release it
				var value = await lazy.Value;
				if (value is IAsyncReleasable releasable)
				{
					await releasable.ReleaseAsync();
				}
			}
		}
	}
}
