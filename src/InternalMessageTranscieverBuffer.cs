/*
 * Stores sequence-numbered byte payloads together with a sequence counter and a lock object. The
 * buffer itself never locks: callers take SyncRoot around every use. The sender side appends items
 * unordered and removes them by predicate. The receiver side keeps items ascending by sequence
 * number and consumes them from the front.
 */
using System;
using System.Collections.Generic;

public class InternalMessageTranscieverBuffer
{
	private uint _currentSequenceNumber;
	
	private readonly object _syncRoot = new object();
	private readonly List<InternalMessageTranscieverBufferItem> _items = new List<InternalMessageTranscieverBufferItem>();
	
	public InternalMessageTranscieverBuffer() {	}
	
	public object SyncRoot
	{
		get { return _syncRoot; }
	}
	
	public uint CurrentSequenceNumber
	{
		get	{ return _currentSequenceNumber; }
		set	{ _currentSequenceNumber = value; }
	}

	/// <summary>
	/// Returns the live list, so enumeration must happen under SyncRoot or a concurrent change
	/// throws during iteration.
	/// </summary>
	public IEnumerable<InternalMessageTranscieverBufferItem> Items
	{
		get	{ return _items; }
	}
	
	public int ItemsCount
	{
		get { return _items.Count; }
	}
	
	public void Clear()
	{
		_items.Clear();
	}

	public void InsertUnorderedItem(byte[] data, uint sequenceNumber)
	{
		_items.Add(CreateItem(data, sequenceNumber));
	}
	
	public void InsertOrderedItem(byte[] data, uint sequenceNumber)
	{
		// Keeps ascending order and drops duplicates. With 4 and 7 stored, inserting 5 finds 7 at
		// index 1 and gives 4, 5, 7; inserting 7 again finds an equal number and adds nothing;
		// inserting 9 finds no index and appends.
		var ascendingSeqNumIndex = _items.FindIndex(item => item.SequenceNumber >= sequenceNumber);
		if (ascendingSeqNumIndex >= 0)
		{
			if (_items[ascendingSeqNumIndex].SequenceNumber > sequenceNumber)
			{
				_items.Insert(ascendingSeqNumIndex, CreateItem(data, sequenceNumber));
			}
		}
		else
		{
			_items.Add(CreateItem(data, sequenceNumber));
		}
	}

	public void RemoveFirstItem()
	{
		RemoveItem(0);
	}
	
	public void RemoveItem(int index)
	{
		_items.RemoveAt(index);
	}

	public void RemoveItem(Func<byte[], uint, bool> condition)
	{
		var index = _items.FindIndex(m => condition(m.Data, m.SequenceNumber));
		if (index >= 0)
		{
			_items.RemoveAt(index);
		}
	}
	
	public bool HasAnyItem()
	{
		return _items.Count > 0;
	}
	
	public InternalMessageTranscieverBufferItem First()
	{
		// Returns null rather than throwing when the buffer is empty.
		return _items.Count == 0 ? null : _items[0];
	}

	protected InternalMessageTranscieverBufferItem CreateItem(byte[] data, uint sequenceNumber)
	{
		return new InternalMessageTranscieverBufferItem { Data = data, SequenceNumber = sequenceNumber };
	}
}

public class InternalMessageTranscieverBufferItem
{
	public InternalMessageTranscieverBufferItem() {	}
	
	public uint SequenceNumber { get; set; }
	public byte[] Data { get; set; }
}
