/*
 * Acts as a touch input source whose touches come from computer players instead of fingers. The
 * constructor creates one ComputerPlayer and one touch for each pud object given, and the two
 * arrays share an index. FixedUpdateCoroutine must be started by the caller. On each physics step
 * it advances every player and then copies their touch positions into the touches, with phase,
 * finger id and deltas filled in. The loop ends once the ball or both puds are gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ComputerPlayerTouchSource : ITouchSource
{
    private readonly int _sourceId;
    private readonly GameObject _pudLeftObject;
    private readonly GameObject _pudRightObject;
    private readonly GameObject _ballObject;

    private TouchInfo[] _touches;
    private ComputerPlayer[] _players;
    private readonly DifficultyLevel _difficultyLevel;

    public ComputerPlayerTouchSource(
        int sourceId,
        GameObject pudLeftObject, GameObject pudRightObject, GameObject ballObject,
        DifficultyLevel difficultyLevel)
    {
        _sourceId = sourceId;
        _pudLeftObject = pudLeftObject;
        _pudRightObject = pudRightObject;
        _ballObject = ballObject;
        _difficultyLevel = difficultyLevel;

        var touches = new List<TouchInfo>();
        var players = new List<ComputerPlayer>();
        // Touch i and player i are added together, so a lone right pud takes index 0.
        if (_pudLeftObject != null)
        {
            // Starting in Ended makes the first update report Began.
            touches.Add(new TouchInfo { Phase = TouchPhase.Ended });
            players.Add(new ComputerPlayer(
                _pudLeftObject.GetComponent<PudBehaviour>(),
                _ballObject.GetComponent<BallBehaviour>(),
                ComputerPlayerParameters.FromDifficulty(_difficultyLevel)));
        }

        if (_pudRightObject != null)
        {
            touches.Add(new TouchInfo { Phase = TouchPhase.Ended });
            players.Add(new ComputerPlayer(
                _pudRightObject.GetComponent<PudBehaviour>(),
                _ballObject.GetComponent<BallBehaviour>(),
                ComputerPlayerParameters.FromDifficulty(_difficultyLevel)));
        }

        _touches = touches.ToArray();
        _players = players.ToArray();
    }

    public IEnumerator FixedUpdateCoroutine()
    {
        while (true)
        {
            if (_ballObject == null)
            {
                break;
            }

            // Unity objects compare equal to null after they are destroyed, so the loop ends when
            // the scene objects are removed.
            if (_pudLeftObject == null && _pudRightObject == null)
            {
                break;
            }

            // The players must update before UpdateTouches reads their TouchPosition.
            foreach (var player in _players)
            {
                player.FixedUpdate();
            }

            UpdateTouches();
            yield return new WaitForFixedUpdate();
        }
    }

    protected void UpdateTouches()
    {
        for (int i = 0; i < _touches.Length; i++)
        {
            if (_touches[i].Phase == TouchPhase.Ended)
            {
                _touches[i].Phase = TouchPhase.Began;
            }
            else
            {
                _touches[i].Phase = TouchPhase.Moved;
            }
            // FingerId is the array index, so it stays stable per pud for the whole game.
            _touches[i].FingerId = i;

            Vector2 lastPosition = _touches[i].Position;
            _touches[i].Position = CalculatePosition(i);
            _touches[i].DeltaPosition = _touches[i].Position - lastPosition;
            _touches[i].DeltaTime = Time.fixedDeltaTime;
        }
    }

    protected Vector2 CalculatePosition(int playerIndex)
    {
        return _players[playerIndex].TouchPosition;
    }

    public int Id
    {
        get { return _sourceId; }
    }

    public bool InputActive
    {
        // A computer source always reports its input as active.
        get { return true; }
    }

    public TouchInfo[] Touches
    {
        get { return _touches; }
    }
}
