/*
 * Keeps a pud's position in step across the match. The owning side sends its position whenever the
 * vertical distance from the last sent value exceeds a threshold, with an incremented counter. The
 * other side keeps the highest-counter message it has received and moves its rigidbody to that
 * position on every physics step.
 */
using UnityEngine;
using System;

public class PudNetworkView : MonoBehaviour 
{
    #region NetworkViewBase
    
    private Transform _transform;
    private Rigidbody2D _rigidbody2D;
    
    private PudDataMessage _sendPudDataMessage;
    private PudDataMessage _receivedPudDataMessage;

    void Start()
    {
        _transform = transform;
        _rigidbody2D = rigidbody2D;
        
        _sendPudDataMessage = new PudDataMessage
        {
            Counter = 0,
            Position = _rigidbody2D.position
        };
        
        _receivedPudDataMessage = new PudDataMessage
        {
            Counter = 0,
            Position = _rigidbody2D.position
        };
        
        // This handler is removed again in OnDestroy.
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.PudDataMessageReceived += MatchMessageTransciever_PudDataMessageReceived;
    }
    
    public bool IsMine { get; set; }

    void FixedUpdate()
    {
        if (IsMine)
        {
            // Only y is compared: a change along x alone never sends. If the last sent y was 1.00,
            // a y of 1.02 sends nothing and a y of 1.03 sends.
            if (Mathf.Abs(_sendPudDataMessage.Position.y - _transform.position.y) > 0.025f)
            {
                _sendPudDataMessage.Position = _transform.position;
                // The counter rises with every send, letting the receiver discard stale or
                // reordered messages.
                _sendPudDataMessage.Counter++;
                MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendPudData(_sendPudDataMessage);
            }
        }
        else
        {
            // Runs on every fixed step even without new data, holding the body at the last
            // accepted position.
            _rigidbody2D.MovePosition(_receivedPudDataMessage.Position);
        }
    }

    void OnDestroy()
    {
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.PudDataMessageReceived -= MatchMessageTransciever_PudDataMessageReceived;
    }

    private void MatchMessageTransciever_PudDataMessageReceived(object sender, EventArgs<PudDataMessage> e)
    {
        // Accepts only strictly newer counters. Both sides start at 0, so the first accepted
        // message needs a counter of at least 1.
        if (!IsMine && e.Data.Counter > _receivedPudDataMessage.Counter)
        {
            _receivedPudDataMessage = e.Data;
        }
    }
    #endregion
}
