/*
 * Encodes match messages as byte arrays whose first byte is a message id and whose remaining bytes
 * are a fixed-layout payload, and decodes incoming arrays back into typed events. A send goes from
 * a Send method through CreateMessageData and the payload appends, then to the wrapped
 * InternalMessageTransciever. Incoming arrays arrive through that same transceiver's
 * MessageReceived event. They are dispatched on byte 0, then length-checked and parsed by the
 * method for that id. Each Send method and its matching receive method must agree on payload order
 * and offsets, and numeric fields use BitConverter's machine byte order on both ends.
 */
using System;

using UnityEngine;
using System.Collections.Generic;

public class ImtBasedMatchMessageTransciever : IMatchMessageTransceiver {

    #region Message Ids

    /// <summary>
    /// Index of the first payload byte. Byte 0 holds the message id, so every payload offset below
    /// is relative to this value and every length check adds it.
    /// </summary>
    private const Int32 MessageOffset                               =    1;

    /// <summary>
    /// Wire ids written as byte 0 by CreateMessageData and matched in the receive switch. Sender
    /// and receiver must use the same value for each message; changing one breaks exchange with any
    /// peer built with the other value.
    /// </summary>
    private const Byte SpawnBallMessageId                           =    1;
    private const Byte SpawnPudMessageId                            =    2;
    private const Byte TransitionTriggeredMessageId                 =    3;
    private const Byte BallDataOnMovementInitializationMessageId    =    4;
    private const Byte BallDataOnCollisionWithPudMessageId          =    5;
    private const Byte PudDataMessageId                             =    6;

    /// <summary>
    /// The match-state messages continue the same one-byte id space, so a new id must not reuse any
    /// value from 1 to 9.
    /// </summary>
    private const Byte MatchDataGoalWaitingForHandleChangedMessageId      =    7;
    private const Byte MatchDataPauseRequestedChangedMessageId            =    8;
    private const Byte MatchDataResumeRequestedChangedMessageId           =    9;

    #endregion

    #region Private Fields

    /// <summary>
    /// Every send goes through this object, and every incoming array arrives through its
    /// MessageReceived event.
    /// </summary>
    private readonly InternalMessageTransciever _internalMessageTransciever;

    private readonly EventRaiser _eventRaiser;

    #endregion

    #region Constructor

    /// <summary>
    /// The external transceiver is not kept directly. All traffic goes through the internal one
    /// created here, which the InternalMessageTransciever property also exposes.
    /// </summary>
    public ImtBasedMatchMessageTransciever(IExternalMessageTransciever externalMessageTransciever) {

        _internalMessageTransciever = new InternalMessageTransciever(externalMessageTransciever);
        _internalMessageTransciever.MessageReceived += _internalMessageTransciever_MessageReceived;

        _eventRaiser = new EventRaiser();

    }

    #endregion

    #region Public Events

    /// <summary>
    /// Raised on receiving a <see cref="SpawnBallMessage"/>
    /// </summary>
    public event EventHandler<EventArgs<SpawnBallMessage>> SpawnBallMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="SpawnPudMessage"/>
    /// </summary>
    public event EventHandler<SpawnPudMessageReceivedEventArgs> SpawnPudMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="TransitionTriggeredMessage"/>
    /// </summary>
    public event EventHandler<EventArgs<TransitionTriggeredMessage>> TransitionTriggeredMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="BallDataOnMovementInitializationMessage"/>
    /// </summary>
    public event EventHandler<EventArgs<BallDataOnMovementInitializationMessage>> BallDataOnMovementInitializationMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="BallDataOnCollisionWithPudMessage"/>
    /// </summary>
    public event EventHandler<EventArgs<BallDataOnCollisionWithPudMessage>> BallDataOnCollisionWithPudMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="PudDataMessage"/>
    /// </summary>
    public event EventHandler<EventArgs<PudDataMessage>> PudDataMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="MatchDataGoalWaitingForHandleChangedMessage"/>.
    /// </summary>
    public event EventHandler<EventArgs<MatchDataGoalWaitingForHandleChangedMessage>> MatchDataGoalWaitingForHandleChangedMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="MatchDataPauseRequestedChangedMessage"/>.
    /// </summary>
    public event EventHandler<EventArgs<MatchDataPauseRequestedChangedMessage>> MatchDataPauseRequestedChangedMessageReceived;

    /// <summary>
    /// Raised on receiving a <see cref="MatchDataResumeRequestedChangedMessage"/>.
    /// </summary>
    public event EventHandler<EventArgs<MatchDataResumeRequestedChangedMessage>> MatchDataResumeRequestedChangedMessageReceived;

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the internal message transceiver.
    /// </summary>
    public InternalMessageTransciever InternalMessageTransciever {
        get {
            return _internalMessageTransciever;
        }
    }

    #endregion

    #region InternalMessageTransciever Event Handlers

    /// <summary>
    /// Entry point for every incoming array. It drops arrays too short to hold an id, then routes
    /// by id to the parser for that message, and each parser does its own payload length check.
    /// </summary>
    private void _internalMessageTransciever_MessageReceived(object sender, InternalMessageReceivedEventArgs e) {

        // Only the id byte is required here. A null or empty array is logged and dropped before
        // the switch indexes byte 0.
        if (!HasMessageLength(e.Data, MessageOffset)) {
            return;
        }

        // Byte 0 picks the parser. Each parser receives the whole array including the id byte,
        // which is why they all read from MessageOffset onward.
        switch (e.Data[0]) {

            case SpawnBallMessageId:
                OnSpawnBallDataReceived(e.Data);
                break;
            case SpawnPudMessageId:
                OnSpawnPudDataReceived(e.Data);
                break;
            case TransitionTriggeredMessageId:
                OnTransitionTriggeredDataReceived(e.Data);
                break;
            case BallDataOnMovementInitializationMessageId:
                OnBallDataOnMovementInitializationDataReceived(e.Data);
                break;
            case BallDataOnCollisionWithPudMessageId:
                OnBallDataOnCollisionWithPudDataReceived(e.Data);
                break;
            case PudDataMessageId:
                OnPudDataDataReceived(e.Data);
                break;
            case MatchDataGoalWaitingForHandleChangedMessageId:
                OnMatchDataGoalWaitingForHandleChangedDataReceived(e.Data);
                break;
            case MatchDataPauseRequestedChangedMessageId:
                OnMatchDataPauseRequestedChangedDataReceived(e.Data);
                break;
            case MatchDataResumeRequestedChangedMessageId:
                OnMatchDataResumeRequestedChangedDataReceived(e.Data);
                break;
            default:
                // An unknown id, as from another build, is dropped like a message of unexpected
                // length.
                break;

        }

    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns true when data is non-null and holds at least length bytes. Longer arrays pass, and
    /// the parsers ignore their extra trailing bytes. For example, a collision message needs
    /// MessageOffset + 53 = 54 bytes, so a 53-byte array is dropped while a 60-byte one is parsed
    /// from its first 54 bytes.
    /// </summary>
    private static Boolean HasMessageLength(Byte[] data, Int32 length) {

        if (data != null && data.Length >= length) {
            return true;
        }

        // A debug log is the only trace of the drop. The caller just returns, so no event is
        // raised.
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.MatchMessageTransciever, "Ignoring message with unexpected length");
        return false;

    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Processes received SpawnBall messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnSpawnBallDataReceived(Byte[] data) {

        // SpawnBall carries no payload, so only the id byte is needed and no length check follows.
        // The args are built with their parameterless constructor, so no message field comes from
        // the data.
        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnSpawnBallDataReceived");

        _eventRaiser.RaiseEvent(this.SpawnBallMessageReceived, new EventArgs<SpawnBallMessage>());

    }

    /// <summary>
    /// Processes received SpawnPud messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnSpawnPudDataReceived(Byte[] data) {

        // The payload is five single bytes in the order SendSpawnPud appends them: court side,
        // powerup type, powerup level, then two country code characters. The total length is 6.
        if (!HasMessageLength(data, MessageOffset + 5)) {
            return;
        }

        // Logs the whole array, id included, as hyphen-separated hex.
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.MatchMessageTransciever, "OnSpawnPudDataReceived: " + BitConverter.ToString(data));

        // Bytes are cast straight to the enum types without a range check, so any byte value
        // yields an enum value, named or not.
        Byte tmCourtSide            = data[MessageOffset + 0];
        Byte tmPowerupType          = data[MessageOffset + 1];
        Byte tmPowerupLevel         = data[MessageOffset + 2];

        // two chars (2 bytes)

        String countryCode          = String.Empty;
        // Each byte is widened to a Char, so the code is rebuilt one byte per character. A sender
        // with no two-character code sends two spaces, which arrive here as a two-space string.
        countryCode += (Char)data[MessageOffset + 3];
        countryCode += (Char)data[MessageOffset + 4];

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.MatchMessageTransciever, "CountryCode = " + countryCode);

        // The second argument is false for data received here and true on SendSpawnPud's local
        // auto-receive path, so handlers can tell the two sources apart.
        _eventRaiser.RaiseEvent(this.SpawnPudMessageReceived, new SpawnPudMessageReceivedEventArgs(new SpawnPudMessage {

            CourtSide = (CourtSide) tmCourtSide,
            PowerupType = (PowerupType) tmPowerupType,
            PowerupLevel = tmPowerupLevel,
            CountryCode = countryCode

        }, false));

    }

    /// <summary>
    /// Processes received TransitionTriggered messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnTransitionTriggeredDataReceived(Byte[] data) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnTransitionTriggeredDataReceived");

        // The payload is one Int32 at offsets 0 to 3, written by SendTransitionTriggered with
        // BitConverter.GetBytes, for a total length of 5.
        if (!HasMessageLength(data, MessageOffset + 4)) {
            return;
        }

        // Read data
        Int32 tmTranstionId = BitConverter.ToInt32(data, MessageOffset + 0);

        _eventRaiser.RaiseEvent(this.TransitionTriggeredMessageReceived, new EventArgs<TransitionTriggeredMessage>(new TransitionTriggeredMessage {

            TranstionId = tmTranstionId

        }));

    }

    /// <summary>
    /// Processes received BallDataOnMovementInitialization messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    public void OnBallDataOnMovementInitializationDataReceived(Byte[] data) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnBallDataOnMovementInitializationDataReceived");

        // The payload is three 4-byte Singles in SendBallDataOnMovementInitialization's append
        // order: velocity x at 0, velocity y at 4 and the expected magnitude at 8. The total
        // length is 13.
        if (!HasMessageLength(data, MessageOffset + 12)) {
            return;
        }

        // Read data
        Vector2 tmVelocity;
        tmVelocity.x = BitConverter.ToSingle(data, MessageOffset + 0);
        tmVelocity.y = BitConverter.ToSingle(data, MessageOffset + 4);

        Single tmExpectedVelocityMagnitudeOriginalValue = BitConverter.ToSingle(data, MessageOffset + 8);

        _eventRaiser.RaiseEvent(this.BallDataOnMovementInitializationMessageReceived, new EventArgs<BallDataOnMovementInitializationMessage>(new BallDataOnMovementInitializationMessage {

            Velocity = tmVelocity,
            ExpectedVelocityMagnitudeOriginalValue = tmExpectedVelocityMagnitudeOriginalValue

        }));

    }

    /// <summary>
    /// Processes received BallDataOnCollisionWithPud messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnBallDataOnCollisionWithPudDataReceived(Byte[] data) {

        // The payload layout is relative to MessageOffset. Eleven 4-byte Singles take offsets 0 to
        // 43: position x and y, velocity x and y, rotation x, y, z and w, angular velocity, and
        // the two expected magnitudes. Then come the court side byte at 44, two 1-byte Booleans at
        // 45 and 46, the wall byte at 47, the bounce count at 48 and the ratio Single at 49 to 52,
        // for 53 payload bytes. SendBallDataOnCollisionWithPud appends fields in exactly this
        // order, so inserting or reordering a field there means shifting every later offset here
        // and the length check.
        if (!HasMessageLength(data, MessageOffset + 53)) {
            return;
        }

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnBallDataOnCollisionWithPudDataReceived: " + BitConverter.ToString(data));

        // Read data

        Vector2 tmPosition;
        tmPosition.x = BitConverter.ToSingle(data, MessageOffset + 0);
        tmPosition.y = BitConverter.ToSingle(data, MessageOffset + 4);

        Vector2 tmVelocity;
        tmVelocity.x = BitConverter.ToSingle(data, MessageOffset + 8);
        tmVelocity.y = BitConverter.ToSingle(data, MessageOffset + 12);

        Quaternion tmRotation;

        // Quaternion components travel as raw x, y, z and w Singles and are assigned as read,
        // without normalization.
        tmRotation.x = BitConverter.ToSingle(data, MessageOffset + 16);
        tmRotation.y = BitConverter.ToSingle(data, MessageOffset + 20);
        tmRotation.z = BitConverter.ToSingle(data, MessageOffset + 24);
        tmRotation.w = BitConverter.ToSingle(data, MessageOffset + 28);

        Single tmAngularVelocity = BitConverter.ToSingle(data, MessageOffset + 32);
        Single tmExpectedVelocityMagnitudeOriginalValue = BitConverter.ToSingle(data, MessageOffset + 36);
        Single tmExpectedVelocityMagnitudeValue = BitConverter.ToSingle(data, MessageOffset + 40);

        // Offset 44 is the first single-byte field after the eleven Singles.
        Byte tmLastHitedPudCourtSide = data[MessageOffset + 44];

        // BitConverter.GetBytes on a Boolean yields one byte, and ToBoolean reads any nonzero byte
        // as true.
        Boolean tmInclinationCorrectionRequested = BitConverter.ToBoolean(data, MessageOffset + 45);
        Boolean tmRotationCorrectionAfterWallHitRequested = BitConverter.ToBoolean(data, MessageOffset + 46);

        Byte tmLastHitedWall = data[MessageOffset + 47];

        Byte tmBetweenOpositeWallsBounceCount = data[MessageOffset + 48];

        // The last field spans offsets 49 to 52, which ends on the final byte the length check
        // guarantees.
        Single tmCrazyBallRatio = BitConverter.ToSingle(data, MessageOffset + 49);

        // Create info packet

        BallDataOnCollisionWithPudMessage message = new BallDataOnCollisionWithPudMessage {

            Position = tmPosition,
            Velocity = tmVelocity,
            Rotation = tmRotation,
            AngularVelocity = tmAngularVelocity,
            ExpectedVelocityMagnitudeOriginalValue = tmExpectedVelocityMagnitudeOriginalValue,
            ExpectedVelocityMagnitudeValue = tmExpectedVelocityMagnitudeValue,
            LastHitedPudCourtSide = (CourtSide)tmLastHitedPudCourtSide,
            InclinationCorrectionRequested = tmInclinationCorrectionRequested,
            RotationCorrectionAfterWallHitRequested = tmRotationCorrectionAfterWallHitRequested,
            LastHitedWall = (WallType)tmLastHitedWall,
            BetweenOpositeWallsBounceCount = tmBetweenOpositeWallsBounceCount,
            CrazyBallRatio = tmCrazyBallRatio

        };

        _eventRaiser.RaiseEvent(this.BallDataOnCollisionWithPudMessageReceived, new EventArgs<BallDataOnCollisionWithPudMessage>(message));

    }

    /// <summary>
    /// Processes received PudData messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnPudDataDataReceived(Byte[] data) {

        // The payload is a UInt32 counter at 0, followed by the position x and y Singles at 4 and
        // 8, for a total length of 13.
        if (!HasMessageLength(data, MessageOffset + 12)) {
            return;
        }

        // Read data
        UInt32 tmCounter = BitConverter.ToUInt32(data, MessageOffset + 0);

        Vector2 tmPosition;
        tmPosition.x = BitConverter.ToSingle(data, MessageOffset + 4);
        tmPosition.y = BitConverter.ToSingle(data, MessageOffset + 8);

        _eventRaiser.RaiseEvent(this.PudDataMessageReceived, new EventArgs<PudDataMessage>(new PudDataMessage {

            Counter = tmCounter,
            Position = tmPosition

        }));

    }

    /// <summary>
    /// Processes received MatchDataGoalWaitingForHandleChanged messages.
    /// </summary>
    /// <param name="data">The binary data.</param>
    protected void OnMatchDataGoalWaitingForHandleChangedDataReceived(Byte[] data) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnMatchDataGoalWaitingForHandleChangedDataReceived");

        // The sender widens the court side to an Int32, so four payload bytes are required even
        // though only one value is carried.
        if (!HasMessageLength(data, MessageOffset + 4)) {
            return;
        }

        // The four bytes are read back as an Int32 and narrowed to a Byte before the enum cast.
        // For a side whose byte value is 1, a little-endian sender writes 01 00 00 00; ToInt32
        // gives 1, and the cast gives 1 again.
        Byte tmCourtSide = (Byte)BitConverter.ToInt32(data, MessageOffset + 0);

        _eventRaiser.RaiseEvent(this.MatchDataGoalWaitingForHandleChangedMessageReceived, new EventArgs<MatchDataGoalWaitingForHandleChangedMessage>(new MatchDataGoalWaitingForHandleChangedMessage {

            CourtSide = (CourtSide) tmCourtSide

        }));

    }

    protected void OnMatchDataPauseRequestedChangedDataReceived(Byte[] data) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnMatchDataPauseRequestedChangedDataReceived");

        if (!HasMessageLength(data, MessageOffset + 1)) {
            return;
        }

        // The flag is a single byte, and any nonzero value reads as true.
        Boolean tmPauseRequested = BitConverter.ToBoolean(data, MessageOffset + 0);

        _eventRaiser.RaiseEvent(this.MatchDataPauseRequestedChangedMessageReceived, new EventArgs<MatchDataPauseRequestedChangedMessage>(new MatchDataPauseRequestedChangedMessage {

            PauseRequested = tmPauseRequested

        }));

    }

    protected void OnMatchDataResumeRequestedChangedDataReceived(Byte[] data) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "OnMatchDataResumeRequestedChangedDataReceived");

        if (!HasMessageLength(data, MessageOffset + 1)) {
            return;
        }

        // This uses the same one-byte Boolean layout as the pause message, under its own id.
        Boolean tmResumeRequested = BitConverter.ToBoolean(data, MessageOffset + 0);

        _eventRaiser.RaiseEvent(this.MatchDataResumeRequestedChangedMessageReceived, new EventArgs<MatchDataResumeRequestedChangedMessage>(new MatchDataResumeRequestedChangedMessage {

            ResumeRequested = tmResumeRequested

        }));

    }

    /// <summary>
    /// Creates a list of message data. The first byte is set to the passed in message id.
    /// </summary>
    /// <param name="messageId">The message id.</param>
    /// <returns>A list of message byte data.</returns>
    protected List<Byte> CreateMessageData(Byte messageId) {

        // Every outgoing message starts with its id at index 0. Each Send method then only appends
        // payload bytes, and the receive side finds the id where the switch reads it.
        return new List<Byte> {

            messageId

        };

    }

    #endregion

    #region IMatchMessageTransceiver (Send) implementations

    /// <summary>
    /// Sends a <see cref="SpawnBallMessage"/>
    /// </summary>
    /// <param name="message">spawn ball message</param>
    /// <param name="autoReceive">a boolean indicating if the message should self receive</param>
    public void SendSpawnBall(SpawnBallMessage message, Boolean autoReceive) {

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "SendSpawnBall");

        // With autoReceive set, local subscribers get the event before the bytes are built and
        // sent. The send happens either way.
        if (autoReceive) {
            _eventRaiser.RaiseEvent(this.SpawnBallMessageReceived, new EventArgs<SpawnBallMessage>());
        }

        // Only the id byte is sent and no field of message is written, which matches the receive
        // side reading none.
        var data                            = CreateMessageData(SpawnBallMessageId);

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    /// <summary>
    /// Sends a <see cref="SpawnPudMessage"/>
    /// </summary>
    /// <param name="message">spawn pud message</param>
    /// <param name="autoReceive">a boolean indicating if the message should self receive</param>
    public void SendSpawnPud(SpawnPudMessage message, Boolean autoReceive) {

        // Local delivery reuses the caller's message object and marks the args true, whereas the
        // receive path builds a new message and passes false.
        if (autoReceive) {
            _eventRaiser.RaiseEvent(this.SpawnPudMessageReceived, new SpawnPudMessageReceivedEventArgs(message, true));
        }

        var data                            = CreateMessageData(SpawnPudMessageId);

        data.Add((Byte)message.CourtSide);
        data.Add((Byte)message.PowerupType);
        data.Add(message.PowerupLevel);

        // Only a code of exactly two characters is written. Null or any other length becomes two
        // space bytes, which keeps the payload at five bytes so the receiver's offsets still line
        // up. Each Char is cast to a Byte, keeping only its low 8 bits in the default unchecked
        // context.
        if (message.CountryCode != null && message.CountryCode.Length == 2) {

            data.Add((Byte)message.CountryCode[0]);
            data.Add((Byte)message.CountryCode[1]);

        } else {

            data.Add(32); // " "
            data.Add(32); // " "

        }

        _internalMessageTransciever.SendMessage(true, data.ToArray());

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.MatchMessageTransciever, "SendSpawnPud: " + BitConverter.ToString(data.ToArray()));

    }

    /// <summary>
    /// Sends a <see cref="TransitionTriggeredMessage"/>
    /// </summary>
    /// <param name="message">transition triggered message</param>
    public void SendTransitionTriggered(TransitionTriggeredMessage message) {

        var data                            = CreateMessageData(TransitionTriggeredMessageId);

        // TranstionId is written as the 4 bytes of an Int32 in machine byte order, and
        // OnTransitionTriggeredDataReceived reads it back with ToInt32.
        data.AddRange(BitConverter.GetBytes(message.TranstionId));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    /// <summary>
    /// Sends a <see cref="BallDataOnMovementInitializationMessage"/>
    /// </summary>
    /// <param name="message">the ball data message</param>
    public void SendBallDataOnMovementInitialization(BallDataOnMovementInitializationMessage message) {

        var data                            = CreateMessageData(BallDataOnMovementInitializationMessageId);

        // This append order defines the offsets 0, 4 and 8 that the receive side reads.
        data.AddRange(BitConverter.GetBytes(message.Velocity.x));
        data.AddRange(BitConverter.GetBytes(message.Velocity.y));

        data.AddRange(BitConverter.GetBytes(message.ExpectedVelocityMagnitudeOriginalValue));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    /// <summary>
    /// Sends a <see cref="BallDataOnCollisionWithPudMessage"/> with the passed in parameter
    /// </summary>
    /// <param name="message">The packet to send</param>
    public void SendBallDataOnCollisionWithPud(BallDataOnCollisionWithPudMessage message) {

        var data                            = CreateMessageData(BallDataOnCollisionWithPudMessageId);

        // Every append below must keep the order and size read back in
        // OnBallDataOnCollisionWithPudDataReceived. The result is 1 id byte plus 53 payload bytes.
        data.AddRange(BitConverter.GetBytes(message.Position.x));
        data.AddRange(BitConverter.GetBytes(message.Position.y));
        data.AddRange(BitConverter.GetBytes(message.Velocity.x));
        data.AddRange(BitConverter.GetBytes(message.Velocity.y));
        data.AddRange(BitConverter.GetBytes(message.Rotation.x));
        data.AddRange(BitConverter.GetBytes(message.Rotation.y));
        data.AddRange(BitConverter.GetBytes(message.Rotation.z));
        data.AddRange(BitConverter.GetBytes(message.Rotation.w));
        data.AddRange(BitConverter.GetBytes(message.AngularVelocity));
        data.AddRange(BitConverter.GetBytes(message.ExpectedVelocityMagnitudeOriginalValue));
        data.AddRange(BitConverter.GetBytes(message.ExpectedVelocityMagnitudeValue));
        // Enum fields are cast to a single Byte, so their underlying values must fit in 0 to 255
        // to round trip.
        data.Add((Byte)message.LastHitedPudCourtSide);
        data.AddRange(BitConverter.GetBytes(message.InclinationCorrectionRequested));
        data.AddRange(BitConverter.GetBytes(message.RotationCorrectionAfterWallHitRequested));
        data.Add((Byte)message.LastHitedWall);
        data.Add(message.BetweenOpositeWallsBounceCount);
        data.AddRange(BitConverter.GetBytes(message.CrazyBallRatio));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

        InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.MatchMessageTransciever, "SendBallDataOnCollisionWithPud: " + BitConverter.ToString(data.ToArray()));

    }

    /// <summary>
    /// Sends a <see cref="PudDataMessage"/>
    /// </summary>
    /// <param name="message">The Pud data message</param>
    public void SendPudData(PudDataMessage message) {

        var data                            = CreateMessageData(PudDataMessageId);

        // The 12 payload bytes are 4 for the counter, then 4 each for x and y.
        data.AddRange(BitConverter.GetBytes(message.Counter));
        data.AddRange(BitConverter.GetBytes(message.Position.x));
        data.AddRange(BitConverter.GetBytes(message.Position.y));

        // The first argument is false only here; every other Send method in this class passes
        // true.
        _internalMessageTransciever.SendMessage(false, data.ToArray());

    }

    /// <summary>
    /// Sends a <see cref="MatchDataGoalWaitingForHandleChangedMessage"/> with the passed in parameter
    /// </summary>
    /// <param name="message">The packet to send</param>
    public void SendMatchDataGoalWaitingForHandleChanged(MatchDataGoalWaitingForHandleChangedMessage message) {

        var data                            = CreateMessageData(MatchDataGoalWaitingForHandleChangedMessageId);

        // The court side is cast to Byte and then widened to Int32, producing the 4-byte field
        // that the receiver narrows back with (Byte)ToInt32.
        data.AddRange(BitConverter.GetBytes((Int32)(Byte)message.CourtSide));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    public void SendMatchDataPauseRequestedChanged(MatchDataPauseRequestedChangedMessage message) {

        var data                            = CreateMessageData(MatchDataPauseRequestedChangedMessageId);

        // GetBytes on a Boolean yields one byte, matching the MessageOffset + 1 length check on
        // receive.
        data.AddRange(BitConverter.GetBytes(message.PauseRequested));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    public void SendMatchDataResumeRequestedChanged(MatchDataResumeRequestedChangedMessage message) {

        var data                            = CreateMessageData(MatchDataResumeRequestedChangedMessageId);

        // One Boolean byte after the id, read back at MessageOffset by
        // OnMatchDataResumeRequestedChangedDataReceived.
        data.AddRange(BitConverter.GetBytes(message.ResumeRequested));

        _internalMessageTransciever.SendMessage(true, data.ToArray());

    }

    #endregion

}
