/*
 * Layers unreliable and reliable messaging on top of an external byte transport. Every message
 * starts with a type byte; reliable ones add a 4-byte sequence number. Sent reliable messages stay
 * in the sender buffer and are resent on every Update until a matching ack removes them. The
 * receiver acks each reliable message and raises MessageReceived in sequence order, holding early
 * messages in the receiver buffer and dropping ones it has already delivered. Each buffer's lock
 * guards its items and counter.
 */
using System;

public class InternalMessageTransciever
{
	/// <summary>
	/// Header sizes: unreliable is the type byte alone, reliable is the type byte plus a 4-byte
	/// uint sequence number (1 + 4 = 5).
	/// </summary>
	private const int UnreliableMessageOffset = 1;
	private const int ReliableMessageOffset = 5;
	
	/// <summary>
	/// Within the type byte, bit 7 set means reliable and bit 6 set means ack; the ack bit is only
	/// read for reliable messages.
	/// </summary>
	private const byte MessageTypeBitIndexForIsAck = 6;
	private const byte MessageTypeBitIndexForIsReliable = 7;
	
	private readonly IExternalMessageTransciever _externalMessageTransciever;
	private readonly EventRaiser _eventRaiser;
	
	private readonly InternalMessageTranscieverBuffer _senderBuffer;
	private readonly InternalMessageTranscieverBuffer _receiverBuffer;

	public InternalMessageTransciever(IExternalMessageTransciever externalMessageTransciever)
	{
		_externalMessageTransciever = externalMessageTransciever;
		// All incoming bytes from the external transport enter through OnMessageReceived from here
		// on.
		_externalMessageTransciever.MessageReceived += _externalMessageTransciever_MessageReceived;
		
		_eventRaiser = new EventRaiser();
		
		_senderBuffer = new InternalMessageTranscieverBuffer();
		_receiverBuffer = new InternalMessageTranscieverBuffer();
	}
	
	public event EventHandler<InternalMessageReceivedEventArgs> MessageReceived;

	private void _externalMessageTransciever_MessageReceived(object sender, EventArgs<byte[]> e)
	{
		OnMessageReceived(e.Data);
	}

	public int SenderBufferCount
	{
		get	{ return _senderBuffer.ItemsCount; }
	}
	
	public int ReceiverBufferCount
	{
		get	{ return _receiverBuffer.ItemsCount; }
	}

	/// <summary>
	/// Resends every reliable message that has not been acked yet. An item leaves the buffer only
	/// when OnReliableAckMessageReceived finds its sequence number, so each Update repeats all
	/// outstanding sends.
	/// </summary>
	public void Update()
	{
		lock (_senderBuffer.SyncRoot)
		{
			foreach (var bufferItem in _senderBuffer.Items)
			{
				_externalMessageTransciever.SendMessage(bufferItem.Data);
			}
		}
	}
	
	public void SendMessage(bool reliable, byte[] data)
	{
		if (!reliable)
			SendUnreliableMessage(data);
		else
			SendReliableMessage(data);
	}
	
	/// <summary>
	/// Both counters restart at 0. If only one peer resets, the receiver still compares new numbers
	/// against its old counter: expecting 7, it acks messages 0 to 6 but drops them as already
	/// delivered.
	/// </summary>
	public void ClearBuffers()
	{
		lock (_senderBuffer.SyncRoot)
		{
			_senderBuffer.Clear();
			_senderBuffer.CurrentSequenceNumber = 0;
		}

		lock (_receiverBuffer.SyncRoot)
		{
			_receiverBuffer.Clear();
			_receiverBuffer.CurrentSequenceNumber = 0;
		}
	}
	
	protected void SendUnreliableMessage(byte[] data)
	{
		var message = CreateUnreliableMessage(data);
		_externalMessageTransciever.SendMessage(message);
	}
	
	protected void SendReliableMessage(byte[] data)
	{
		lock (_senderBuffer.SyncRoot)
		{
			// Taking the number, storing the message and incrementing all happen under the lock,
			// so concurrent senders get distinct numbers. Storing before sending ensures an ack
			// that arrives quickly still finds the item.
			var message = CreateReliableMessage(data, _senderBuffer.CurrentSequenceNumber);
			_senderBuffer.InsertUnorderedItem(message, _senderBuffer.CurrentSequenceNumber);
			
			var sequenceNumber = _senderBuffer.CurrentSequenceNumber;
			
			_senderBuffer.CurrentSequenceNumber++;
			
			_externalMessageTransciever.SendMessage(message);
			
			InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "SendReliableMessage with seq. no. = " + sequenceNumber);
		}
	}

	protected void SendReliableAckMessage(uint sequenceNumber)
	{
		var message = CreateReliableAckMessage(sequenceNumber);
		_externalMessageTransciever.SendMessage(message);
		
		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "SendReliableAckMessage with seq. no. = " + sequenceNumber);
	}
	
	protected byte[] CreateUnreliableMessage(byte[] data)
	{
		byte messageType = 0;
		// Clearing a bit in a zero byte changes nothing, so the unreliable type byte is always 0.
		SetBit(ref messageType,	MessageTypeBitIndexForIsReliable, false);
		
		return CreateMessage(data, messageType, UnreliableMessageOffset);
	}
	
	protected byte[] CreateReliableMessage(byte[] data, uint sequenceNumber)
	{
		byte messageType = 0;
		SetBit(ref messageType,	MessageTypeBitIndexForIsAck, false);
		SetBit(ref messageType,	MessageTypeBitIndexForIsReliable, true);
		
		var message = CreateMessage(data, messageType, ReliableMessageOffset);
		
		// BitConverter uses the machine's byte order, placing the number in bytes 1 to 4; on
		// little-endian hardware, sequence 1 becomes 01 00 00 00. Both ends must share that order.
		var sequenceNumberInBytes = BitConverter.GetBytes(sequenceNumber);
		Buffer.BlockCopy(sequenceNumberInBytes, 0, message, 1, sequenceNumberInBytes.Length);
		
		return message;
	}
	
	protected byte[] CreateReliableAckMessage(uint sequenceNumber)
	{
		byte messageType = 0;
		SetBit(ref messageType,	MessageTypeBitIndexForIsAck, true);
		SetBit(ref messageType,	MessageTypeBitIndexForIsReliable, true);
		
		// An ack has no payload, so it is exactly 5 bytes: type byte plus sequence number.
		var message = CreateMessage(new byte[0], messageType, ReliableMessageOffset);
		
		var sequenceNumberInBytes = BitConverter.GetBytes(sequenceNumber);
		Buffer.BlockCopy(sequenceNumberInBytes, 0, message, 1, sequenceNumberInBytes.Length);
		
		return message;
	}

	protected byte[] CreateMessage(byte[] data, byte messageType, int offset)
	{
		// Makes room for the header and copies the payload after it, for example 3 data bytes with
		// offset 5 give an 8-byte message. Only the type byte is set here; callers fill the
		// sequence number bytes.
		var message = new byte[data.Length + offset];
		message[0] = messageType;
		Buffer.BlockCopy(data, 0, message, offset, data.Length);
		return message;
	}

	protected byte[] ExtractDataFromUnreliableMessage(byte[] message)
	{
		// Strips the 1-byte header; a 1-byte message yields an empty payload.
		var data = new byte[message.Length - UnreliableMessageOffset];
		Buffer.BlockCopy(message, UnreliableMessageOffset, data, 0, message.Length - UnreliableMessageOffset);
		return data;
	}
	
	protected byte[] ExtractDataFromReliableMessage(byte[] message, out bool isAck, out uint sequenceNumber)
	{
		var data = new byte[message.Length - ReliableMessageOffset];
		Buffer.BlockCopy(message, ReliableMessageOffset, data, 0, message.Length - ReliableMessageOffset);
		
		var messageType = message[0];
		isAck = GetBit(messageType, MessageTypeBitIndexForIsAck);
		
		// Reads back the four bytes written by CreateReliableMessage or CreateReliableAckMessage.
		sequenceNumber = BitConverter.ToUInt32(message, 1);
		
		return data;
	}

	protected void OnMessageReceived(byte[] message)
	{
		// Null or empty messages are ignored because there is no type byte to read.
		if (message == null || message.Length < UnreliableMessageOffset)
			return;
		
		var isReliable = GetBit(message[0], MessageTypeBitIndexForIsReliable);
		if (!isReliable)
		{
			var data = ExtractDataFromUnreliableMessage(message);
			OnUnreliableMessageReceived(data);
		}
		else
		{
			// Reliable messages too short to hold a sequence number are ignored before the header
			// is parsed.
			if (message.Length < ReliableMessageOffset)
				return;
			
			bool isAck;
			uint sequenceNumber;
			var data = ExtractDataFromReliableMessage(message, out isAck, out sequenceNumber);
			if (!isAck)
			{
				OnReliableMessageReceived(data, sequenceNumber);
			}
			else
			{
				OnReliableAckMessageReceived(sequenceNumber);
			}
		}
	}

	protected void OnUnreliableMessageReceived(byte[] data)
	{
		RaiseMessageReceived(data, false);
	}

	protected void OnReliableMessageReceived(byte[] data, uint sequenceNumber)
	{
		// Every reliable message is acked, including duplicates and ones already delivered. That
		// way a sender whose earlier ack was lost still stops resending.
		SendReliableAckMessage(sequenceNumber);
		
		lock (_receiverBuffer.SyncRoot)
		{
			// With the counter at 3: sequence 5 is buffered for later, 3 is delivered now, and 2
			// falls through both branches and is dropped as already delivered.
			if (sequenceNumber > _receiverBuffer.CurrentSequenceNumber)
			{
				OnSubsequentReliableMessageReceived(data, sequenceNumber);
			}
			else if (sequenceNumber == _receiverBuffer.CurrentSequenceNumber)
			{
				OnExpectedReliableMessageReceived(data);
			}
		}
	}
	
	protected void OnSubsequentReliableMessageReceived(byte[] data, uint sequenceNumber)
	{
		lock (_receiverBuffer.SyncRoot)
		{
			_receiverBuffer.InsertOrderedItem(data, sequenceNumber);
			
			InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "OnSubsequentReliableMessageReceived with seq. no. = " + sequenceNumber);
		}
	}

	protected void OnExpectedReliableMessageReceived(byte[] data)
	{
		lock (_receiverBuffer.SyncRoot)
		{
			RaiseMessageReceived(data, true);
			
			_receiverBuffer.CurrentSequenceNumber++;
			
			InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "OnExpectedReliableMessageReceived with seq. no. = " + (_receiverBuffer.CurrentSequenceNumber - 1));
		
			InternalMessageTranscieverBufferItem item;
			// Drains buffered messages that have become consecutive. With the counter at 3 and 4,
			// 5 and 7 buffered, receiving 3 delivers 3, 4 and 5, stops at 7, and leaves the
			// counter at 6.
			while (_receiverBuffer.HasAnyItem() && (item = _receiverBuffer.First()).SequenceNumber == _receiverBuffer.CurrentSequenceNumber)
			{
				RaiseMessageReceived(item.Data, true);
				
				_receiverBuffer.CurrentSequenceNumber++;
			
				InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "OnExpectedReliableMessageReceived (From Buffer) with seq. no. = " + (_receiverBuffer.CurrentSequenceNumber - 1));
				
				// The item is removed only after it is raised and the counter advanced, so First
				// sees the next candidate on the following loop pass.
				_receiverBuffer.RemoveFirstItem();
			}
		}
	}
	
	protected void OnReliableAckMessageReceived(uint sequenceNumber)
	{
		lock (_senderBuffer.SyncRoot)
		{
			// Only the first item with that sequence number is removed; an ack for an unknown
			// number changes nothing.
			_senderBuffer.RemoveItem((message, sn) => sn == sequenceNumber);
			
			InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.InternalMessageTransciever, "OnReliableAckMessageReceived with seq. no. = " + sequenceNumber);
		}
	}

	protected bool GetBit(byte b, int bitIndex)
	{
		// For example, type byte 0xC0 with bit index 6 gives 0xC0 & 0x40 = 0x40 > 0, so this
		// returns true.
		return (b & (1 << bitIndex)) > 0;
	}
	
	protected void SetBit(ref byte b, int bitIndex, bool flag)
	{
		if (flag)
			b = (byte) (b | (byte) (1 << bitIndex));
		else
			b = (byte) (b & (byte) ~(1 << bitIndex));
	}
	
	/// <summary>
	/// On the reliable path this runs while the receiver lock is held, so handlers execute inside
	/// that lock.
	/// </summary>
	protected virtual void RaiseMessageReceived(byte[] data, bool reliable)
	{
		_eventRaiser.RaiseEvent(MessageReceived, new InternalMessageReceivedEventArgs { Data = data, Reliable = reliable });
	}
}
