/*
 * A bounded, lock-guarded list of rigidbody sync states with the newest first. Reliable states are
 * put at the front. Unreliable states are placed by descending timestamp, since they may arrive
 * out of order. Each put adds one item and then trims at most one from the end, which keeps the
 * count within maxSize.
 */
using System;
using System.Collections.Generic;

public class PudNetworkRigidbody2DSyncBuffer
{
	private readonly int _maxSize;
	
	private readonly List<PudNetworkRigidbody2DSyncState> _buffer;
	/// <summary>
	/// Kept equal to _buffer.Count by every method that changes the list.
	/// </summary>
	private int _bufferCount;
	
	private object _syncRoot = new object();

	public PudNetworkRigidbody2DSyncBuffer(int maxSize)
	{
		_maxSize = maxSize;
		_buffer = new List<PudNetworkRigidbody2DSyncState>(_maxSize);
		_bufferCount = 0;
	}
	
	public void Clear()
	{
		lock (_syncRoot)
		{
			_buffer.Clear();
			_bufferCount = 0;
		}
	}
	
	public PudNetworkRigidbody2DSyncState[] ToArray()
	{
		PudNetworkRigidbody2DSyncState[] array;
		lock (_syncRoot)
		{
			array = _buffer.ToArray();
		}
		return array;
	}
	
	public void Put(ref PudNetworkRigidbody2DSyncState state, UnityEngine.NetworkStateSynchronization networkStateSynchronization)
	{
		if (networkStateSynchronization == UnityEngine.NetworkStateSynchronization.ReliableDeltaCompressed)
		{
			PutForReliableDeltaCompressed(ref state);
		}
		else if (networkStateSynchronization == UnityEngine.NetworkStateSynchronization.Unreliable)
		{
			PutForUnreliable(ref state);
		}
		else
		{
			// Only the two modes above are accepted; any other synchronization mode throws.
			throw new ArgumentException("networkStateSynchronization");
		}
	}
	
	public void PutForReliableDeltaCompressed(ref PudNetworkRigidbody2DSyncState state)
	{
		lock (_syncRoot)
		{
			_buffer.Insert(0, state);
			_bufferCount++;
			TrimBuffer();
		}
	}

	public void PutForUnreliable(ref PudNetworkRigidbody2DSyncState state)
	{
		lock (_syncRoot)
		{
			int index = -1;
			for (int i = 0; i < _bufferCount; i++) 
			{
				// Finds the first older entry. With timestamps 9, 6, 3, inserting 7 stops at index
				// 1 and gives 9, 7, 6, 3. Inserting 2 finds nothing older and is appended.
				if (_buffer[i].Timestamp < state.Timestamp)
				{
					index = i;
					break;
				}
			}
			
			if (index != -1)
				_buffer.Insert(index, state);
			else
				_buffer.Add(state);
			
			_bufferCount++;
			TrimBuffer();
		}
	}

	public void TrimBuffer()
	{
		if (_bufferCount > _maxSize)
		{
			// Drops the oldest item, which is the last one. With maxSize 3, a fourth put removes
			// the last item and the count returns to 3.
			_buffer.RemoveAt(_bufferCount - 1);
			_bufferCount--;
		}
	}
}
