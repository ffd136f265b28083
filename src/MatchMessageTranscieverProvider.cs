/*
 * Builds one shared pair of transceivers: a GoogleMessageTransciever wrapped by an
 * ImtBasedMatchMessageTransciever. The ImtBased one is also exposed through the interface
 * property. Callers that take the Google transceiver from Instance, as GoogleNetworkMatchCreator
 * does when a room connects, hand incoming bytes to the same object the ImtBased transceiver was
 * built around.
 */
using UnityEngine;

public class MatchMessageTranscieverProvider {

    #region Private Fields

    private IMatchMessageTransceiver _matchMessageTransciever;
    private readonly ImtBasedMatchMessageTransciever _imtBasedMatchMessageTransciever;
    private readonly GoogleMessageTransciever _googleMessageTransciever;

    #endregion

    #region Constructor

    protected MatchMessageTranscieverProvider() {

        _googleMessageTransciever = new GoogleMessageTransciever();
        // The ImtBased transceiver is built around this exact Google instance, so the
        // GoogleMessageTransciever property returns the object it was constructed with.
        _imtBasedMatchMessageTransciever = new ImtBasedMatchMessageTransciever(_googleMessageTransciever);

        _matchMessageTransciever = _imtBasedMatchMessageTransciever;

    }

    #endregion

    #region Public Static Methods

    /// <summary>
    /// This is initialized once by the static field initializer, and Instance always returns this
    /// same object.
    /// </summary>
    private static MatchMessageTranscieverProvider _instance = new MatchMessageTranscieverProvider();

    /// <summary>
    /// Gets the match message transceiver provider instance.
    /// </summary>
    /// <value>The match message transceiver provider instance.</value>
    public static MatchMessageTranscieverProvider Instance {
        get {
            return _instance;
        }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the message transceiver.
    /// </summary>
    /// <value>The message transceiver.</value>
    public IMatchMessageTransceiver MatchMessageTransciever {
        get {
            return _matchMessageTransciever;
        }
    }

    public ImtBasedMatchMessageTransciever ImtBasedMatchMessageTransciever {
        get {
            return _imtBasedMatchMessageTransciever;
        }
    }

    public GoogleMessageTransciever GoogleMessageTransciever {
        get {
            return _googleMessageTransciever;
        }
    }

    #endregion

}
