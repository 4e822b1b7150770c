using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Monitoring {
/// <summary>
/// buffer holds new items and cached holds items already returned by Data(); their combined count
/// never exceeds bufferSize.
/// </summary>
public class MonitoringDataCache<T> {
	private readonly int                bufferSize;
	private readonly Queue<T>           buffer;
	private readonly List<T>            cached;

	public MonitoringDataCache (int bufferSize = 1000) {
		if (bufferSize < 1) {
			throw new ArgumentException("Must have buffer size > 0", nameof(bufferSize));
		}

		buffer    = new Queue<T>(bufferSize);
		cached    = new List<T>(bufferSize);
		this.bufferSize = bufferSize;
	}

	/// <summary>
	/// Add data to buffer.
	/// If buffer is full, 1st element in the cache will be cleared. If cache is empty, 1st element in the buffer will
	/// be cleared.
	/// Data will be added into the buffer.
	/// </summary>
	/// <param name="value"></param>
	public void Add (T value) {
		// check buffer full
		if (cached.Count + buffer.Count == bufferSize) {
			// clear 1st element
			if (cached.Count > 0) {
				// Oldest first: cached items predate everything in buffer. With size 3, adding a,
				// b, c, d keeps b, c, d.
				cached.RemoveAt(0);
			} else {
				buffer.Dequeue();
			}
		}

		// add data to buffer
		buffer.Enqueue(value);
	}

	/// <summary>
	/// Get array of T data
	/// </summary>
	/// <returns></returns>
	public T[] Data () {
		// concat buffer to cached
		cached.AddRange(buffer);
		// empty buffer
		buffer.Clear();
		// Returned items stay in cached, so repeated calls return them again until ClearCache.
		return cached.ToArray();
	}

	/// <summary>
	/// Empty cached data only
	/// </summary>
	public void ClearCache () {
		cached.Clear();
	}

	// empty all data
	public void ClearAll () {
		cached.Clear();
		buffer.Clear();
	}
}
}
