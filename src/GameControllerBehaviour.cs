/*
 * Runs a two-player ball match in Unity, either offline or against a remote peer, by driving a
 * state machine that Update advances each frame. The public Start* methods tear down any previous
 * match, validate and store the request, and then build the machine. Offline starts build it at
 * once. Online starts build it only when the network adapter raises Connected. State callbacks
 * spawn the ball and puds, set up touch input, place and launch the ball, score goals, and pause
 * or resume by saving and restoring the ball's velocities. Ball collision and trigger events
 * update the shared MatchData, whose flags and timers the transition conditions read, and results
 * leave through C# events raised by RaiseEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameControllerBehaviour : MonoBehaviour
{
    #region constants
    /// <summary>
    /// Number of samples in the sine lookup table built in Start. The camera shake indexes it
    /// modulo this size, so each entry covers one thirtieth of a period, which is 12 degrees.
    /// </summary>
    private const int SinValueCacheSize = 30;
    #endregion

    #region events
    /// <summary>
    /// All events are raised through RaiseEvent, which does nothing when no handler is attached.
    /// The five network events re-raise the adapter's own event arguments unchanged.
    /// </summary>
    public event EventHandler<PausedEventArgs> Paused;
    public event EventHandler<EventArgs> Resumed;
    public event EventHandler<MatchEndedEventArgs> MatchEnded;
    public event EventHandler<MatchStartedEventArgs> MatchStarted;
    public event EventHandler<NetworkMatchSetupProgressedEventArgs> NetworkMatchSetupProgressed;
    public event EventHandler<NetworkMatchSetupFailedEventArgs> NetworkMatchSetupFailed;
    public event EventHandler<NetworkMatchRoleAssignedEventArgs> NetworkMatchRoleAssigned;
    public event EventHandler<NetworkMatchConnectedEventArgs> NetworkMatchConnected;
    public event EventHandler<NetworkMatchDisconnectedEventArgs> NetworkMatchDisconnected;
    #endregion

    #region editor visible

    #region game objects
    public GameObject ballObjectPrefab;
    public GameObject pudLeftObjectPrefab;
    public GameObject pudRightObjectPrefab;
    public Transform ballObjectPlaceHolderObject;
    public Transform pudLeftObjectPlaceHolderObject;
    public Transform pudRightObjectPlaceHolderObject;
    public Texture2D courtTextures;
    public GoalPostBehaviour goalPostLeftBehaviour;
    public GoalPostBehaviour goalPostRightBehaviour;
    public GameObject wallTop;
    public GameObject wallBottom;
    public GameObject goalLeftObject;
    public GameObject goalRightObject;
    public GameObject centerCircleObject;
    public GameObject ballHitEffectPrefab;
    public GameObject goalStarsEffectPrefab;
    public GameObject goalTextEffectPrefab;
    public GameObject goalTextEffectPlaceholder;
    /// <summary>
    /// Captured the first time SetMatchViewRotation runs and never overwritten, so each later
    /// rotation is applied to this original position rather than to an already rotated one.
    /// </summary>
    private Vector3? _goalTextEffectPlaceholderInitialPosition = null;
    public InputControllerBehaviour inputControllerBehaviour;
    /// <summary>
    /// Assigned when a pud is spawned, either offline or when a spawn message arrives online. The
    /// field is not cleared when the object is destroyed.
    /// </summary>
    private PudBehaviour _pudLeftBehaviour;
    private PudBehaviour _pudRightBehaviour;
    /// <summary>
    /// Ball of the current match. Its three events are subscribed in InitializeSpawnedBall, and
    /// each pud gets a reference to it in InitializeSpawnedPud.
    /// </summary>
    private BallBehaviour _ballBehaviour;

    #endregion

    #region sounds
    public AudioClip goalAudioClip;
    public AudioClip whistleAudioClip;
    public AudioClip endingWhistleAudioClip;
    public AudioClip kick1AudioClip;
    public AudioClip kick2AudioClip;
    public AudioClip kick3AudioClip;
    public AudioClip puff1AudioClip;
    /// <summary>
    /// Plays whistles and the goal sound on this controller's game object and is created in Start.
    /// _ballAudioManager plays kicks and wall puffs on the ball; it is recreated for each spawned
    /// ball and set to null in DestroyMatchObjects.
    /// </summary>
    private AudioManager _gameControllerAudioManager;
    private AudioManager _ballAudioManager;
    #endregion
    #endregion

    #region public properties
    /// <summary>
    /// Holds the request stored by StartMatchPreparation and is null before the first start. On a
    /// client, InitializeStateBegin switches its player locations in place.
    /// </summary>
    public StartMatchRequest StartMatchRequest
    {
        get
        {
            return _startMatchRequest;
        }
    }

    /// <summary>
    /// Null until the first Update creates it. Starting a match, including an offline one, reads
    /// this adapter, so at least one frame must have run first.
    /// </summary>
    public NetworkMatchCreatorAdapter NetworkMatchCreatorAdapter
    {
        get
        {
            return _networkMatchCreatorAdapter;
        }
    }
    #endregion

    /// <summary>
    /// The sine table is static and is only filled while it is still null, so all instances share
    /// one copy. Entry i holds sin(2πi/30): entry 0 is 0, entry 7 is sin(84°) ≈ 0.995, and entry 15
    /// is about 0.
    /// </summary>
    protected void Start()
    {
        MouseToTouchEmulator.RegisterOwner(this);
        // Starts the endless pump of the internal message transceiver. It runs for this
        // behaviour's whole lifetime, independent of any match.
        StartUpdateInternalMessageTransciever();
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SpawnBallMessageReceived += MatchMessageTransciever_SpawnBallMessageReceived;
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SpawnPudMessageReceived += MatchMessageTransciever_SpawnPudMessageReceived;
        _gameControllerAudioManager = new AudioManager(gameObject, this);
        if (_sinValuesCache == null)
        {
            _sinValuesCache = new float[SinValueCacheSize];
            for (var i = 0; i < SinValueCacheSize; i++)
            {
                _sinValuesCache[i] = (float)Math.Sin((2 * Mathf.PI) * i / SinValueCacheSize);
            }

        }
    }

    protected void Update()
    {
        // Feeds the emulator before anything else in the frame, so touch data derived from the
        // mouse is current when the match updates below.
        MouseToTouchEmulator.Update(this, Time.deltaTime);
        // _resourcesLoaded is static, so the sprites and materials load once per process. Later
        // instances reuse the static dictionaries.
        if (!_resourcesLoaded)
        {
            _pudSprites = new PudSpriteLoader().LoadPudSprites();
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ResourceLoading, "Resources loaded: PUD SPRITES");
            _ballMaterials = new BallMaterialLoader().LoadBallMaterials();
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ResourceLoading, "Resources loaded: BALL MATERIALS");
            _flagSprites = new FlagSpritesLoader().LoadFlagSprites();
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.ResourceLoading, "Resources loaded: ALL FLAG SPRITES");
            _resourcesLoaded = true;
        }
        // The adapter is created on the first frame and then kept. Both synchronizers are added as
        // components on this game object and share the same adapter instance.
        if (_networkMatchCreatorAdapter == null)
        {
            _networkMatchCreatorAdapter = new NetworkMatchCreatorAdapter(GameManager.Instance.Social);
            _networkMatchCreatorAdapter.SetupProgressed += _networkMatchCreatorAdapter_SetupProgressed;
            _networkMatchCreatorAdapter.SetupFailed += _networkMatchCreatorAdapter_SetupFailed;
            _networkMatchCreatorAdapter.RoleAssigned += _networkMatchCreatorAdapter_RoleAssigned;
            _networkMatchCreatorAdapter.Connected += _networkMatchCreatorAdapter_Connected;
            _networkMatchCreatorAdapter.Disconnected += _networkMatchCreatorAdapter_Disconnected;
            _networkMatchDataSynchronizer = gameObject.AddComponent<NetworkMatchDataSynchornizer>();
            _networkMatchDataSynchronizer.SetNetworkMatchCreatorAdapter(_networkMatchCreatorAdapter);
            _networkTransitionSynchronizer = gameObject.AddComponent<NetworkTransitionSynchornizer>();
            _networkTransitionSynchronizer.SetNetworkMatchCreatorAdapter(_networkMatchCreatorAdapter);
        }
        // Nothing happens here until ResetMatch has built a state machine. After that, every frame
        // drives the machine built in BuildMatchStateMachine.
        if (_match != null)
        {
            _match.Update();
        }
    }

    /// <summary>
    /// This handler and the next two only re-raise the adapter's events to this controller's
    /// subscribers.
    /// </summary>
    private void _networkMatchCreatorAdapter_SetupProgressed(object sender, NetworkMatchSetupProgressedEventArgs e)
    {
        RaiseEvent(NetworkMatchSetupProgressed, e);
    }

    private void _networkMatchCreatorAdapter_SetupFailed(object sender, NetworkMatchSetupFailedEventArgs e)
    {
        RaiseEvent(NetworkMatchSetupFailed, e);
    }

    private void _networkMatchCreatorAdapter_RoleAssigned(object sender, NetworkMatchRoleAssignedEventArgs e)
    {
        RaiseEvent(NetworkMatchRoleAssigned, e);
    }

    /// <summary>
    /// Clears the internal transceiver's buffers before notifying subscribers and before
    /// OnStartMatchComplete builds the online match. The new match therefore starts with empty send
    /// and receive buffers.
    /// </summary>
    private void _networkMatchCreatorAdapter_Connected(object sender, NetworkMatchConnectedEventArgs e)
    {
        MatchMessageTranscieverProvider.Instance.ImtBasedMatchMessageTransciever.InternalMessageTransciever.ClearBuffers();
        RaiseEvent(NetworkMatchConnected, e);
        OnStartMatchComplete();
    }

    /// <summary>
    /// Clears the buffers and notifies subscribers, but leaves the match state machine as it is.
    /// </summary>
    private void _networkMatchCreatorAdapter_Disconnected(object sender, NetworkMatchDisconnectedEventArgs e)
    {
        MatchMessageTranscieverProvider.Instance.ImtBasedMatchMessageTransciever.InternalMessageTransciever.ClearBuffers();
        RaiseEvent(NetworkMatchDisconnected, e);
    }
    /// <summary>
    /// Spawns the ball on this peer whenever a spawn-ball message is received. The server sends
    /// that message from SpawnMatchObjectsOnlineCoroutine.
    /// </summary>
    private void MatchMessageTransciever_SpawnBallMessageReceived(object sender, EventArgs<SpawnBallMessage> e)
    {
        SpawnBallOnline();
    }

    /// <summary>
    /// AutoReceived is passed as isMine: when true the pud becomes Local, otherwise Remote. A
    /// message whose court side is neither Left nor Right throws.
    /// </summary>
    private void MatchMessageTransciever_SpawnPudMessageReceived(object sender, SpawnPudMessageReceivedEventArgs e)
    {
        var msg = e.Message;
        switch (msg.CourtSide)
        {
            case CourtSide.Left:
                SpawnPudLeftOnline(new Powerup(msg.PowerupType, msg.PowerupLevel), e.Message.CountryCode, e.AutoReceived);
                break;
            case CourtSide.Right:
                SpawnPudRightOnline(new Powerup(msg.PowerupType, msg.PowerupLevel), e.Message.CountryCode, e.AutoReceived);
                break;
            default:
                throw new InvalidOperationException("Cannot spawn pud with undefined court side.");
        }
    }

    /// <summary>
    /// Plays a random kick sound on the ball and counts a hit for the player on the pud's court
    /// side. If GetPlayer returns null, only the sound plays.
    /// </summary>
    private void _ballBehaviour_CollisionWithPudDetected(object sender, BallPudCollisionEventArgs e)
    {
        AudioPlayRandmKickSoundAndDestroy();
        var player = _matchData.GetPlayer(e.PudCourtSide);
        if (player != null)
        {
            player.HitCount++;
        }

    }
    /// <summary>
    /// Only hits on the top or bottom wall are handled. Each one spawns a hit effect at the first
    /// contact point, destroyed after a fixed short delay, plays the puff sound and increments
    /// WallHitCount. Other collisions are ignored.
    /// </summary>
    private void _ballBehaviour_CollisionEntered2D(object sender, CollisionEntered2DEventArgs e)
    {
        if (e.Collision.gameObject == wallTop || e.Collision.gameObject == wallBottom)
        {
            GameObject go = (GameObject)Instantiate(ballHitEffectPrefab, e.Collision.contacts[0].point, Quaternion.identity);
            Destroy(go, 0.15789473f);
            AudioPlayAndDestroy(_ballAudioManager, puff1AudioClip);
            _matchData.WallHitCount++;
        }
    }

    /// <summary>
    /// Records which side's goal the ball entered, which is the side that conceded. Once this is no
    /// longer Undefined, the Play to Goal transition condition becomes true.
    /// </summary>
    private void _ballBehaviour_TriggerEntered2D(object sender, TriggerEntered2DEventArgs e)
    {
        if (e.Collider.gameObject == goalLeftObject)
        {
            _matchData.GoalWaitingForHandle = CourtSide.Left;

        }
        else if (e.Collider.gameObject == goalRightObject)
        {
            _matchData.GoalWaitingForHandle = CourtSide.Right;
        }
    }

    /// <summary>
    /// Each component is skipped when it is not assigned. The placeholder position is rotated about
    /// the world origin from its first recorded value; for example, (2,0,0) rotated 180° about z
    /// becomes (-2,0,0).
    /// </summary>
    public void SetMatchViewRotation(Quaternion rotation)
    {
        if (goalPostLeftBehaviour != null)
        {
            goalPostLeftBehaviour.SetScoreDigitsRotation(rotation);
        }
        if (goalPostRightBehaviour != null)
        {
            goalPostRightBehaviour.SetScoreDigitsRotation(rotation);
        }
        if (goalTextEffectPlaceholder != null)
        {
            goalTextEffectPlaceholder.transform.rotation = rotation;
            if (!_goalTextEffectPlaceholderInitialPosition.HasValue)
            {
                _goalTextEffectPlaceholderInitialPosition = goalTextEffectPlaceholder.transform.position;
            }
            goalTextEffectPlaceholder.transform.position = rotation * _goalTextEffectPlaceholderInitialPosition.Value;
        }
    }
    /// <summary>
    /// Offline starts run synchronously: cleanup, validation and storing the request, then
    /// OnStartMatchComplete builds and starts the state machine in the same call.
    /// </summary>
    public void StartMatchOffline(StartMatchRequest startMatchRequest)
    {
        StartMatchPreparation(startMatchRequest);
        StartMatchOffline();
    }

    /// <summary>
    /// Online starts only store the request and ask the adapter for a match, passing the callback
    /// through. The match itself is built later in _networkMatchCreatorAdapter_Connected.
    /// </summary>
    public void StartMatchOnlineWithAnybody(Action<bool> authenticationCallback, StartMatchRequest startMatchRequest)
    {
        StartMatchPreparation(startMatchRequest);
        StartMatchOnlineWithAnybody(authenticationCallback);
    }

    public void StartMatchOnlineWithGoogleFriend(Action<bool> authenticationCallback, StartMatchRequest startMatchRequest, bool asInvitedPlayer)
    {
        StartMatchPreparation(startMatchRequest);
        StartMatchOnlineWithGoogleFriend(authenticationCallback, asInvitedPlayer);
    }

    /// <summary>
    /// Needs a started match, since it reads _matchData and _startMatchRequest. It flags a pause
    /// that Preparation, Play or Goal turn into the Pause state at their next transition check.
    /// Once UsedPauses reaches MaxPauseCount it returns false and changes nothing; for example,
    /// with a maximum of 2 the third call fails.
    /// </summary>
    public bool PauseMatch()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Gameplay, "PauseMatch()");
        if (_matchData.UsedPauses < _startMatchRequest.MaxPauseCount)
        {
            _matchData.PauseRequested = true;
            _matchData.PauseOwner = true;
            _matchData.UsedPauses++;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only succeeds when this side owns the pause set in PauseMatch. ResumeRequested is cleared
    /// again in PauseStateEnd.
    /// </summary>
    public bool ResumeMatch()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Gameplay, "ResumeMatch()");
        if (_matchData.PauseOwner)
        {
            _matchData.ResumeRequested = true;
            _matchData.PauseOwner = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reuses the stored request, so a start must have happened before. It runs the full cleanup
    /// and restart with the same settings.
    /// </summary>
    public void RestartMatchOffline()
    {
        StartMatchOffline(_startMatchRequest);
    }

    public void BreakMatch()
    {
        StopMatch();
    }

    public void CancelOnlineMathPreparation(Action<bool> authenticationCallback)
    {
        _networkMatchCreatorAdapter.Disconnect(authenticationCallback);
    }
    /// <summary>
    /// Stops the running match, which disconnects it if a player was remote. It then disables input
    /// and destroys the ball and puds, and runs before every new start.
    /// </summary>
    protected void CleanupMatch()
    {
        StopMatch();
        DisableInputController();
        DestroyMatchObjects();
    }
    /// <summary>
    /// Does nothing unless a match exists and is running. For matches with a remote player it also
    /// disconnects the adapter, passing a null callback.
    /// </summary>
    protected void StopMatch()
    {
        if (_match != null && _match.IsRunning)
        {
            _match.Stop();
            if (_startMatchRequest.AnyPlayer(PlayerLocation.Remote))
            {
                _networkMatchCreatorAdapter.Disconnect(null);
            }
        }
    }

    /// <summary>
    /// Turns off touch analysis and deactivates all touches. This is used at cleanup and when a
    /// match ends on a score.
    /// </summary>
    protected void DisableInputController()
    {
        inputControllerBehaviour.DisableInputAnalysis();
        inputControllerBehaviour.DeactivateAllTouches();
    }

    protected void EnableInputController()
    {
        inputControllerBehaviour.EnableInputAnalysis();
        inputControllerBehaviour.ActivateAllTouches();
    }

    /// <summary>
    /// The behaviour fields are not reset here; the next spawn replaces them. Only the ball's audio
    /// manager is dropped.
    /// </summary>
    protected void DestroyMatchObjects()
    {
        if (_ballBehaviour != null)
        {
            Destroy(_ballBehaviour.gameObject);
            _ballAudioManager = null;
        }
        if (_pudLeftBehaviour != null)
        {
            Destroy(_pudLeftBehaviour.gameObject);
        }
        if (_pudRightBehaviour != null)
        {
            Destroy(_pudRightBehaviour.gameObject);
        }
    }

    /// <summary>
    /// Cleanup runs before validation. A request with two remote players therefore throws only
    /// after the previous match has been torn down, and the old request stays stored.
    /// </summary>
    protected void StartMatchPreparation(StartMatchRequest startMatchRequest)
    {
        CleanupMatch();
        ValidateStartMatchRequest(startMatchRequest);
        _startMatchRequest = startMatchRequest;
    }

    protected void StartMatchOffline()
    {
        OnStartMatchComplete();
    }

    protected void StartMatchOnlineWithAnybody(Action<bool> authenticationCallback)
    {
        _networkMatchCreatorAdapter.PlayWithAnybody(authenticationCallback);
    }

    protected void StartMatchOnlineWithGoogleFriend(Action<bool> authenticationCallback, bool asInvitedPlayer)
    {
        _networkMatchCreatorAdapter.PlayWithGoogleFriend(authenticationCallback, asInvitedPlayer);
    }

    /// <summary>
    /// Shared last step of offline and online starts. MatchData must exist before the machine
    /// starts, because the state callbacks and transition conditions read it.
    /// </summary>
    protected void OnStartMatchComplete()
    {
        ResetMatchData();
        ResetMatch();
    }

    /// <summary>
    /// The factory is chosen by whether any player is remote and receives both players' types and
    /// locations. A FakeOnline object is attached only when the request asks for it;
    /// InitializeSpawnedPud later gives it to the left pud.
    /// </summary>
    protected void ResetMatchData()
    {
        var matchDataFactory = CreateMatchDataFactory();
        _matchData = matchDataFactory.Create(_startMatchRequest.PlayerLeftSetup.PlayerType,
                                             _startMatchRequest.PlayerRightSetup.PlayerType,
                                             _startMatchRequest.PlayerLeftSetup.PlayerLocation,
                                             _startMatchRequest.PlayerRightSetup.PlayerLocation);
        if (_startMatchRequest.IsFakeOnline)
        {
            _matchData.FakeOnline = new FakeOnline();
        }
    }
    protected void ResetMatch()
    {
        _match = BuildMatchStateMachine();
        _match.Start();
    }

    /// <summary>
    /// The network factory receives the data synchronizer component added in Update. Matches
    /// without a remote player use the plain MatchDataFactory.
    /// </summary>
    protected IMatchDataFactory CreateMatchDataFactory()
    {
        if (_startMatchRequest.AnyPlayer(PlayerLocation.Remote))
        {
            return new NetworkMatchDataFactory(_networkMatchDataSynchronizer);
        }
        else
        {
            return new MatchDataFactory();
        }
    }

    /// <summary>
    /// Flow: Initialize until the objects are spawned, then MatchStart, which moves on at the first
    /// check, then Preparation for just over one second. Play lasts until a goal, and Goal lasts
    /// just over one second before returning to Preparation. Pause can be entered from Preparation,
    /// Play and Goal and returns to the state saved as PausableState. MatchStart and Pause have no
    /// update callback.
    /// </summary>
    protected StateMachine BuildMatchStateMachine()
    {
        ITransitionFactory transitionFactory = CreateTransitionFactory();
        var stateMachineBuilder = new StateMachineBuilder(transitionFactory);

        State initializeState = stateMachineBuilder.CreateState(MatchState.Initialize, InitializeStateBegin, InitializeStateUpdate);
        State matchStartState = stateMachineBuilder.CreateState(MatchState.MatchStart, MatchStartStateBegin, null, MatchStartStateEnd);
        State preparationState = stateMachineBuilder.CreateState(MatchState.Preparation, PreparationStateBegin, PreparationStateUpdate);
        State playState = stateMachineBuilder.CreateState(MatchState.Play, PlayStateBegin, PlayStateUpdate);
        State goalState = stateMachineBuilder.CreateState(MatchState.Goal, GoalStateBegin, GoalStateUpdate);
        State pauseState = stateMachineBuilder.CreateState(MatchState.Pause, PauseStateBegin, null, PauseStateEnd);

        stateMachineBuilder.AddTransition(initializeState, matchStartState, () => { return _matchData.Initialized; });
        stateMachineBuilder.AddTransition(matchStartState, preparationState, () => { return true; });
        stateMachineBuilder.AddTransition(preparationState, playState, () => { return _matchData.TimerForPreparationState > 1; });
        stateMachineBuilder.AddTransition(preparationState, pauseState, () => { return _matchData.PauseRequested; });
        stateMachineBuilder.AddTransition(playState, goalState, () => { return (_matchData.GoalWaitingForHandle != CourtSide.Undefined); });
        stateMachineBuilder.AddTransition(playState, pauseState, () => { return _matchData.PauseRequested; });
        stateMachineBuilder.AddTransition(goalState, preparationState, () => { return _matchData.TimerForGoalState > 1; });
        stateMachineBuilder.AddTransition(goalState, pauseState, () => { return _matchData.PauseRequested; });
        // ResumeRequested is cleared in PauseStateEnd, and PausableState holds only one state, so
        // at most one of these three transitions fires.
        stateMachineBuilder.AddTransition(pauseState, preparationState, () => { return _matchData.ResumeRequested && _matchData.PausableState == preparationState; });
        stateMachineBuilder.AddTransition(pauseState, playState, () => { return _matchData.ResumeRequested && _matchData.PausableState == playState; });
        stateMachineBuilder.AddTransition(pauseState, goalState, () => { return _matchData.ResumeRequested && _matchData.PausableState == goalState; });

        return stateMachineBuilder.GetStateMachine();
    }

    /// <summary>
    /// Online matches use a transition factory that is given the transition synchronizer and the
    /// adapter. Offline matches use the plain TransitionFactory.
    /// </summary>
    protected ITransitionFactory CreateTransitionFactory()
    {
        if (_startMatchRequest.AnyPlayer(PlayerLocation.Remote))
        {
            return new NetworkTranstionFactory(_networkTransitionSynchronizer, _networkMatchCreatorAdapter);
        }
        else
        {
            return new TransitionFactory();
        }
    }

    /// <summary>
    /// On a client, the player locations in the stored request are switched before IsNetworkMatch
    /// is computed and before spawning. The spawn path is therefore chosen from the switched
    /// request.
    /// </summary>
    protected void InitializeStateBegin()
    {
        if (_networkMatchCreatorAdapter.IsClient)
        {
            _startMatchRequest.SwitchPlayerLocations();
        }
        _matchData.IsNetworkMatch = _startMatchRequest.AnyPlayer(PlayerLocation.Remote);
        SpawnMatchObjects();
    }

    /// <summary>
    /// Polled every frame until MatchObjectsSpawned is set, which happens at once offline and at
    /// the end of the coroutine online. It then links the puds to the ball and sets Initialized,
    /// which allows the move to MatchStart.
    /// </summary>
    protected void InitializeStateUpdate()
    {
        if (_matchData.MatchObjectsSpawned)
        {
            _ballBehaviour.SetPuds(_pudLeftBehaviour, _pudRightBehaviour);
            _matchData.Initialized = true;
        }
    }
    /// <summary>
    /// Copies the pud country codes and the initial scores into MatchData and shows the scores
    /// without effects. It then registers the touch sources and the objects they may control.
    /// </summary>
    protected void MatchStartStateBegin()
    {
        _matchData.PlayerLeft.CountryCode = _pudLeftBehaviour.CountryCode;
        _matchData.PlayerRight.CountryCode = _pudRightBehaviour.CountryCode;
        _matchData.PlayerLeft.Score = _startMatchRequest.PlayerLeftSetup.InitialScore;
        _matchData.PlayerRight.Score = _startMatchRequest.PlayerRightSetup.InitialScore;
        ShowScore(CourtSide.Left, _matchData.PlayerLeft.Score, false);
        ShowScore(CourtSide.Right, _matchData.PlayerRight.Score, false);
        List<ITouchSource> touchSources = new List<ITouchSource>();
        // The screen source is always registered. A computer touch generator is added only when at
        // least one player is a computer.
        touchSources.Add(new ScreenTouchSource((int)MatchTouchSourceId.Screen, TouchInfoCoordinateType.World));
        if (_startMatchRequest.AnyPlayer(PlayerType.Computer))
        {
            DifficultyLevel difficultyLevel;
            if (_startMatchRequest.IsFakeOnline)
            {
                difficultyLevel = DifficultyLevel.FakeOnline;
            }
            else
            {
                difficultyLevel = _startMatchRequest.GlobalOptions.DifficultyAsDifficultyLevel;
            }
            // Only sides played by the computer get their pud passed, the other side gets null.
            // Fake online requests override the configured difficulty with
            // DifficultyLevel.FakeOnline.
            var generator = new ComputerPlayerTouchSource((int)MatchTouchSourceId.Generator,
                                                           _startMatchRequest.PlayerLeftSetup.PlayerType == PlayerType.Computer ? _pudLeftBehaviour.gameObject : null,
                                                           _startMatchRequest.PlayerRightSetup.PlayerType == PlayerType.Computer ? _pudRightBehaviour.gameObject : null,
                                                           _ballBehaviour.gameObject,
                                                           difficultyLevel);
            touchSources.Add(generator);
            StartCoroutine(generator.FixedUpdateCoroutine());
        }
        inputControllerBehaviour.RegisterTouchSources(touchSources.ToArray());
        List<TouchableObject> touchableObjects = new List<TouchableObject>();
        // Only local puds become touchable. Each one is bound to the screen source for a human or
        // to the generator for a computer.
        if (_startMatchRequest.PlayerLeftSetup.PlayerLocation == PlayerLocation.Local)
        {
            touchableObjects.Add(new TouchableObject()
            {
                GameObject = _pudLeftBehaviour.gameObject,
                TouchSourceId = (int)ToMatchTouchSourceId(_startMatchRequest.PlayerLeftSetup.PlayerType)
            });
        }
        if (_startMatchRequest.PlayerRightSetup.PlayerLocation == PlayerLocation.Local)
        {
            touchableObjects.Add(new TouchableObject()
            {
                GameObject = _pudRightBehaviour.gameObject,
                TouchSourceId = (int)ToMatchTouchSourceId(_startMatchRequest.PlayerRightSetup.PlayerType)
            });
        }
        // The center circle calls PauseMatch through CheckGameObjectTouches. Demo matches
        // therefore cannot be paused by touch.
        if (!_startMatchRequest.IsDemo)
        {
            touchableObjects.Add(new TouchableObject()
            {
                GameObject = centerCircleObject,
                TouchSourceId = (int)MatchTouchSourceId.Screen
            });
        }
        inputControllerBehaviour.SetTouchableObjects(touchableObjects.ToArray());
    }

    /// <summary>
    /// Touch analysis starts only when MatchStart ends. The recorded begin time is used later for
    /// MatchTime in RaiseMatchEnded.
    /// </summary>
    protected void MatchStartStateEnd()
    {
        inputControllerBehaviour.EnableInputAnalysis();
        _matchData.MatchBeginTime = Time.realtimeSinceStartup;
        RaiseMatchStarted();
    }

    protected void PreparationStateBegin()
    {
        // When returning from Pause, GetAndResetResumingFromPause reports it, and the ball and
        // timers are left as they were, so the countdown continues instead of restarting.
        if (!_matchData.GetAndResetResumingFromPause())
        {
            SaveCurrentStateAsPausable();
            CancelBallMovement();
            InitializeBallPlacement();
            _matchData.TimerForPreparationState = 0;
            _matchData.StartWhistlePlayed = false;
        }
    }

    protected void PreparationStateUpdate()
    {
        DebugConsoleBehaviour.LogGameObjects(_ballBehaviour.gameObject, _pudLeftBehaviour.gameObject, _pudRightBehaviour.gameObject);
        AnyStateUpdate();
        // Dividing the scaled deltaTime by timeScale gives the real frame duration. For example, a
        // 0.02 s frame at timeScale 0.5 has deltaTime 0.01, and 0.01 / 0.5 gives 0.02 again.
        _matchData.TimerForPreparationState += Time.deltaTime / Time.timeScale;
        // The whistle plays once when less than 0.38 of the second remains, that is when the timer
        // passes 0.62. The move to Play follows once it exceeds 1.
        if (!_matchData.StartWhistlePlayed && (1 - _matchData.TimerForPreparationState) < 0.38f)
        {
            _matchData.StartWhistlePlayed = true;
            AudioPlayAndDestroy(_gameControllerAudioManager, whistleAudioClip);
        }
    }
    protected void PlayStateBegin()
    {
        // Set on every entry into Play, including a resume from Pause.
        _ballBehaviour.ActionInProgress = true;
        // On a fresh entry it records the action start for the longest-action statistic and
        // launches the ball. It also clears the pending goal; otherwise the Play to Goal
        // condition, still true from the previous goal, would fire again at once.
        if (!_matchData.GetAndResetResumingFromPause())
        {
            SaveCurrentStateAsPausable();
            _matchData.LastActionBeginTime = Time.realtimeSinceStartup;
            InitializeBallMovement();
            _matchData.GoalWaitingForHandle = CourtSide.Undefined;
        }

    }

    protected void PlayStateUpdate()
    {
        DebugConsoleBehaviour.LogGameObjects(_ballBehaviour.gameObject, _pudLeftBehaviour.gameObject, _pudRightBehaviour.gameObject);
        AnyStateUpdate();
    }


    /// <summary>
    /// Skipped when resuming from Pause, so a goal is scored only once.
    /// </summary>
    protected void GoalStateBegin()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Gameplay, "void GoalStateBegin()");
        if (!_matchData.GetAndResetResumingFromPause())
        {
            SaveCurrentStateAsPausable();
            // Keeps the longest action in seconds; for example, an action of 7.3 s replaces a
            // previous best of 5 s.
            var actionTime = Time.realtimeSinceStartup - _matchData.LastActionBeginTime;
            if (actionTime > _matchData.LongestActionTime)
            {
                _matchData.LongestActionTime = actionTime;
            }
            CourtSide loserCourtSide = _matchData.GoalWaitingForHandle;
            // The side stored in GoalWaitingForHandle conceded the goal, so UpdateScore awards the
            // point to the other player.
            UpdateScore(loserCourtSide);
            _ballBehaviour.SetLastGoalLoserCourtSide(loserCourtSide);
            _ballBehaviour.ActionInProgress = false;
            AudioPlayAndDestroy(_gameControllerAudioManager, goalAudioClip);
            ShakeCameraOnGoal();
            if (!_startMatchRequest.IsDemo)
            {
                // Outside demo matches the match ends when either score reaches exactly 10.
                // MatchEnded is raised before StopMatch, which disconnects online matches.
                if (_matchData.PlayerLeft.Score == 10 || _matchData.PlayerRight.Score == 10)
                {
                    SetWinnerIconVisible(_matchData.PlayerRight.Score, _matchData.PlayerLeft.Score);
                    AudioPlayAndDestroy(_gameControllerAudioManager, endingWhistleAudioClip);
                    DisableInputController();
                    RaiseMatchEnded();
                    StopMatch();
                }
            }
            // The Goal to Preparation transition fires once this timer passes 1. Unlike the
            // Preparation timer, it adds scaled deltaTime.
            _matchData.TimerForGoalState = 0;
        }
    }

    /// <summary>
    /// Decides from the scores in _matchData. Right gets the icon only with a strictly higher
    /// score; otherwise, including a tie, left gets it.
    /// </summary>
    private void SetWinnerIconVisible(int playerRightScore, int playerLeftScore)
    {
        bool rightIsWinner = _matchData.PlayerRight.Score > _matchData.PlayerLeft.Score;
        goalPostRightBehaviour.SetWinnerIconVisible(rightIsWinner);
        goalPostLeftBehaviour.SetWinnerIconVisible(!rightIsWinner);
    }

    public void SetWinnerIconInvisible()
    {
        goalPostRightBehaviour.SetWinnerIconVisible(false);
        goalPostLeftBehaviour.SetWinnerIconVisible(false);
    }
    protected void GoalStateUpdate()
    {
        AnyStateUpdate();
        _matchData.TimerForGoalState += Time.deltaTime;
    }

    /// <summary>
    /// Saves a copy of the ball's rigidbody and stops the ball by zeroing both velocities. It
    /// consumes PauseRequested, so the next pause needs a new request. The Paused event reports the
    /// pauses left as max minus used; for example, 3 - 1 = 2.
    /// </summary>
    protected void PauseStateBegin()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Gameplay, "PauseStateBegin()");
        _matchData.PausedBallRigidbodyCopy = Rigidbody2DCopy.FromRigidbody2D(_ballBehaviour.rigidbody2D);
        _ballBehaviour.rigidbody2D.velocity = Vector2.zero;
        _ballBehaviour.rigidbody2D.angularVelocity = 0;
        _matchData.PauseRequested = false;
        RaisePaused(_matchData.PauseOwner, _startMatchRequest.MaxPauseCount, _matchData.UsedPauses);
    }

    /// <summary>
    /// Restores only velocity and angular velocity from the copy and clears the resume flag.
    /// Setting ResumingFromPause makes the Begin callback of the state being returned to skip its
    /// reset.
    /// </summary>
    protected void PauseStateEnd()
    {
        var rigidbody2DCopy = _matchData.PausedBallRigidbodyCopy;
        _matchData.PausedBallRigidbodyCopy = null;
        _ballBehaviour.rigidbody2D.velocity = rigidbody2DCopy.Velocity;
        _ballBehaviour.rigidbody2D.angularVelocity = rigidbody2DCopy.AngularVelocity;
        _matchData.ResumeRequested = false;
        _matchData.ResumingFromPause = true;
        RaiseResumed();
    }

    /// <summary>
    /// Shared per-frame step of Preparation, Play and Goal. Pause has no update callback, so
    /// touches are not processed while paused.
    /// </summary>
    protected void AnyStateUpdate()
    {
        CheckGameObjectTouches();
    }

    /// <summary>
    /// Called from Begin callbacks. It stores _match.CurrentState, which the three resume
    /// transitions compare against.
    /// </summary>
    protected void SaveCurrentStateAsPausable()
    {
        _matchData.PausableState = _match.CurrentState;
    }

    /// <summary>
    /// Rejects only requests with two remote players. Requests with one remote player or none pass.
    /// </summary>
    protected void ValidateStartMatchRequest(StartMatchRequest startMatchRequest)
    {
        if (startMatchRequest.BothPlayers(PlayerLocation.Remote))
        {
            throw new InvalidOperationException("Cannot start match with two network players.");
        }
    }

    /// <summary>
    /// The path is chosen by IsNetworkMatch, which InitializeStateBegin has just computed.
    /// </summary>
    protected void SpawnMatchObjects()
    {
        if (!_matchData.IsNetworkMatch)
        {
            SpawnMatchObjectsOffline();
        }
        else
        {
            SpawnMatchObjectsOnline();
        }
    }

    /// <summary>
    /// Everything is spawned synchronously, so all flags are set at once. The ball comes first
    /// because InitializeSpawnedPud gives _ballBehaviour to each pud.
    /// </summary>
    protected void SpawnMatchObjectsOffline()
    {
        SpawnBallOffline();
        SpawnPudLeftOffline();
        SpawnPudRightOffline();
        _matchData.BallSpawned = true;
        _matchData.PudLeftSpawned = true;
        _matchData.PudRightSpawned = true;
        _matchData.MatchObjectsSpawned = true;
    }

    protected void SpawnMatchObjectsOnline()
    {
        // Requires an established connection in either the server or the client role; otherwise it
        // throws.
        if (!_networkMatchCreatorAdapter.IsServer && !_networkMatchCreatorAdapter.IsClient)
        {
            throw new InvalidOperationException("Cannot spawn match objects in online mode becouse there is no established connection.");
        }
        // The logging is wrapped in an empty catch, so a failure while reading the buffer counts
        // cannot stop the spawn coroutine from starting.
        try
        {
            InternalDebug.Log(DebugLogLevel.Debug,
                              DebugLogTag.LoadingOnlineMatchObjectsFebruary08,
                              "SpawnMatchObjectsOnline " + _networkMatchCreatorAdapter.NetworkPlayerType + " s/r: " + MatchMessageTranscieverProvider.Instance.ImtBasedMatchMessageTransciever.InternalMessageTransciever.SenderBufferCount + "/" + MatchMessageTranscieverProvider.Instance.ImtBasedMatchMessageTransciever.InternalMessageTransciever.ReceiverBufferCount);
        }
        catch
        {
        }
        StartCoroutine(SpawnMatchObjectsOnlineCoroutine());
    }

    /// <summary>
    /// Only the server sends the spawn-ball message, and both peers wait until their own handler
    /// has spawned the ball. Each peer then sends a spawn message for its local pud with its court
    /// side, powerup and country code, and waits until both puds exist before signalling
    /// completion.
    /// </summary>
    protected IEnumerator SpawnMatchObjectsOnlineCoroutine()
    {
        if (_networkMatchCreatorAdapter.IsServer)
        {
            MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendSpawnBall(new SpawnBallMessage(), true);
        }

        while (!_matchData.BallSpawned)
        {
            yield return null;
        }
        StartMatchPlayerSetup localPlayerSetup = _startMatchRequest.LocalPlayer();
        MatchMessageTranscieverProvider.Instance.MatchMessageTransciever.SendSpawnPud(new SpawnPudMessage
                                                                                      {
                                                                                          CourtSide = localPlayerSetup.CourtSide,
                                                                                          PowerupType = localPlayerSetup.Powerup.Type,
                                                                                          PowerupLevel = localPlayerSetup.Powerup.Level,
                                                                                          CountryCode = GameManager.Instance.Options.CountryCode
                                                                                      }, true);

        while (!_matchData.PudLeftSpawned || !_matchData.PudRightSpawned)
        {
            yield return null;
        }
        _matchData.MatchObjectsSpawned = true;
    }

    /// <summary>
    /// Spawns the ball at the placeholder's position and rotation and subscribes to its events.
    /// </summary>
    protected void SpawnBallOffline()
    {
        _ballBehaviour = SpawnGameObjectOffline(ballObjectPrefab, ballObjectPlaceHolderObject).GetComponent<BallBehaviour>();
        InitializeSpawnedBall();
    }

    protected void SpawnPudLeftOffline()
    {
        _pudLeftBehaviour = SpawnGameObjectOffline(pudLeftObjectPrefab, pudLeftObjectPlaceHolderObject).GetComponent<PudBehaviour>();
        // Offline, both puds are Local and both take the country code from the local options.
        InitializeSpawnedPud(_pudLeftBehaviour, CourtSide.Left, PlayerLocation.Local, _startMatchRequest.PlayerLeftSetup.Powerup, GameManager.Instance.Options.CountryCode);
    }

    protected void SpawnPudRightOffline()
    {
        _pudRightBehaviour = SpawnGameObjectOffline(pudRightObjectPrefab, pudRightObjectPlaceHolderObject).GetComponent<PudBehaviour>();
        InitializeSpawnedPud(_pudRightBehaviour, CourtSide.Right, PlayerLocation.Local, _startMatchRequest.PlayerRightSetup.Powerup, GameManager.Instance.Options.CountryCode);
    }

    /// <summary>
    /// Instantiates the prefab at the placeholder's position and rotation; SpawnGameObjectOnline
    /// does the same.
    /// </summary>
    protected GameObject SpawnGameObjectOffline(GameObject prefab, Transform placeHolder)
    {
        return Instantiate(prefab, placeHolder.position, placeHolder.rotation) as GameObject;
    }

    /// <summary>
    /// Online, the ball also receives the network adapter. BallSpawned is set here, which releases
    /// the first wait in the spawn coroutine.
    /// </summary>
    protected void SpawnBallOnline()
    {
        _ballBehaviour = SpawnGameObjectOnline(ballObjectPrefab, ballObjectPlaceHolderObject).GetComponent<BallBehaviour>();
        _ballBehaviour.SetNetworkMatchCreatorAdapter(_networkMatchCreatorAdapter);
        InitializeSpawnedBall();
        _matchData.BallSpawned = true;
    }

    /// <summary>
    /// isMine decides whether the pud is Local or Remote. The online step then adds the network
    /// view and enables colliders only for the local pud.
    /// </summary>
    protected void SpawnPudLeftOnline(Powerup powerup, string countryCode, bool isMine)
    {
        _pudLeftBehaviour = SpawnGameObjectOnline(pudLeftObjectPrefab, pudLeftObjectPlaceHolderObject).GetComponent<PudBehaviour>();
        InitializeSpawnedPud(_pudLeftBehaviour, CourtSide.Left, isMine ? PlayerLocation.Local : PlayerLocation.Remote, powerup, countryCode);
        InitializeSpawnedPudOnline(_pudLeftBehaviour, isMine);
        _matchData.PudLeftSpawned = true;
    }
    protected void SpawnPudRightOnline(Powerup powerup, string countryCode, bool isMine)
    {
        _pudRightBehaviour = SpawnGameObjectOnline(pudRightObjectPrefab, pudRightObjectPlaceHolderObject).GetComponent<PudBehaviour>();
        InitializeSpawnedPud(_pudRightBehaviour, CourtSide.Right, isMine ? PlayerLocation.Local : PlayerLocation.Remote, powerup, countryCode);
        InitializeSpawnedPudOnline(_pudRightBehaviour, isMine);
        _matchData.PudRightSpawned = true;
    }

    protected GameObject SpawnGameObjectOnline(GameObject prefab, Transform placeHolder)
    {
        return Instantiate(prefab, placeHolder.position, placeHolder.rotation) as GameObject;
    }

    /// <summary>
    /// Adds a PudNetworkView marked with isMine. It enables the pud's polygon collider and the goal
    /// collider on its side only when the pud is local, overriding the true set by
    /// InitializeSpawnedPud, so a peer detects goals only in its own goal.
    /// </summary>
    protected void InitializeSpawnedPudOnline(PudBehaviour pudBehaviour, bool isMine)
    {
        PudNetworkView pudNetworkView = pudBehaviour.gameObject.AddComponent<PudNetworkView>();
        pudNetworkView.IsMine = isMine;
        pudBehaviour.gameObject.GetComponent<PolygonCollider2D>().enabled = isMine;
        SetGoalObjectCollisionEnabled(pudBehaviour.CourtSide, isMine);
    }

    /// <summary>
    /// Subscribes to the new ball's collision, 2D collision and trigger events and creates the
    /// audio manager on the ball.
    /// </summary>
    protected void InitializeSpawnedBall()
    {
        _ballBehaviour.CollisionWithPudDetected += _ballBehaviour_CollisionWithPudDetected;
        _ballBehaviour.CollisionEntered2D += _ballBehaviour_CollisionEntered2D;
        _ballBehaviour.TriggerEntered2D += _ballBehaviour_TriggerEntered2D;
        _ballAudioManager = new AudioManager(_ballBehaviour.gameObject, this);
    }
    /// <summary>
    /// Only the left pud receives the FakeOnline object, which is null unless the request is fake
    /// online. The goal collider on the pud's side is always enabled here.
    /// </summary>
    protected void InitializeSpawnedPud(PudBehaviour pudBehaviour,
                                      CourtSide courtSide,
                                      PlayerLocation playerLocation,
                                      Powerup powerup,
                                      string countryCode)
    {
        if (courtSide == CourtSide.Left)
        {
            pudBehaviour.SetFakeOnline(_matchData.FakeOnline);
        }
        pudBehaviour.SetCourtSide(courtSide);
        pudBehaviour.SetPlayerLocation(playerLocation);
        pudBehaviour.SetBall(_ballBehaviour);
        pudBehaviour.SetPowerup(powerup);
        pudBehaviour.SetCountryCode(countryCode);
        SetGoalObjectCollisionEnabled(pudBehaviour.CourtSide, true);
    }
    protected void CancelBallMovement()
    {
        _ballBehaviour.CancelMovement();
    }
    protected void InitializeBallPlacement()
    {
        _ballBehaviour.InitializePlacement();
    }
    protected void InitializeBallMovement()
    {
        _ballBehaviour.InitializeMovement(_startMatchRequest);
    }

    /// <summary>
    /// Vibrates only when the option is on and the match is not a demo. The point goes to the
    /// player opposite the conceding side; for example, a goal in the Left goal increments
    /// PlayerRight's score. A side matching neither player, such as Undefined, throws.
    /// </summary>
    protected void UpdateScore(CourtSide loserCourtSide)
    {
        if (_startMatchRequest.GlobalOptions.IsVibration && !_startMatchRequest.IsDemo)
        {
            Handheld.Vibrate();
        }
        if (_matchData.PlayerLeft.CourtSide == loserCourtSide)
        {
            _matchData.PlayerRight.Score++;
            ShowScore(_matchData.PlayerRight.CourtSide, _matchData.PlayerRight.Score, true);
        }
        else if (_matchData.PlayerRight.CourtSide == loserCourtSide)
        {
            _matchData.PlayerLeft.Score++;
            ShowScore(_matchData.PlayerLeft.CourtSide, _matchData.PlayerLeft.Score, true);
        }
        else
        {
            throw new InvalidOperationException("Goal court side does not belong to any player.");
        }
    }

    /// <summary>
    /// The scoring player's goal post shows the new score, and the other post blinks when effects
    /// are on.
    /// </summary>
    protected void ShowScore(CourtSide courtSide, int score, bool withEffects)
    {
        if (courtSide == CourtSide.Left)
        {
            ShowScore(goalPostLeftBehaviour, goalPostRightBehaviour, score, withEffects);
        }
        else
        {
            ShowScore(goalPostRightBehaviour, goalPostLeftBehaviour, score, withEffects);
        }
    }
    protected void ShowScore(GoalPostBehaviour winnerGoalPost, GoalPostBehaviour loserGoalPost, int score, bool withEffects)
    {
        winnerGoalPost.SetScore(score);
        if (withEffects)
        {
            loserGoalPost.Blink();
            // The stars appear at the scoring post and last 1.5 s. The goal text appears at the
            // placeholder, using its current rotation, and lasts 0.5 s.
            GameObject goalStarsEffect = (GameObject)Instantiate(goalStarsEffectPrefab, winnerGoalPost.starsEffectPlaceholder.transform.position, Quaternion.identity);
            Destroy(goalStarsEffect, 1.5f);
            GameObject goalTextEffect = (GameObject)Instantiate(goalTextEffectPrefab, goalTextEffectPlaceholder.transform.position, goalTextEffectPlaceholder.transform.rotation);
            Destroy(goalTextEffect, 0.5f);
        }
    }
    /// <summary>
    /// Any side other than Left or Right throws an ArgumentException before a collider is touched.
    /// </summary>
    protected void SetGoalObjectCollisionEnabled(CourtSide courtSide, bool enabled)
    {
        GameObject goalObject = null;
        switch (courtSide)
        {
            case CourtSide.Left:
                goalObject = goalLeftObject;
                break;
            case CourtSide.Right:
                goalObject = goalRightObject;
                break;
            default:
                throw new ArgumentException("courtSide");
        }
        goalObject.collider2D.enabled = enabled;
    }

    /// <summary>
    /// Every touch on a pud is forwarded with its active flag and position, whatever its phase. A
    /// touch on the object named "CenterCircle" calls PauseMatch only while it is active and not
    /// ended; the pause limit then bounds how often that succeeds.
    /// </summary>
    protected void CheckGameObjectTouches()
    {
        foreach (GameObjectTouch goTouch in inputControllerBehaviour.GameObjectTouches)
        {
            PudBehaviour pudBehav = goTouch.GameObject.GetComponent<PudBehaviour>();
            if (pudBehav != null)
            {
                HandlePudTouches(pudBehav, goTouch);
            }
            else if (goTouch.GameObject.name == "CenterCircle" && goTouch.IsActive && goTouch.Phase != TouchPhase.Ended)
            {
                HandleCenterCircleTouch();
            }
        }
    }
    protected void HandlePudTouches(PudBehaviour pudBehav, GameObjectTouch gameObjectTouch)
    {
        pudBehav.ApplyTouch(gameObjectTouch.IsActive, gameObjectTouch.TouchPosition);
    }
    protected void HandleCenterCircleTouch()
    {
        PauseMatch();
    }

    /// <summary>
    /// Human maps to Screen and Computer to Generator; any other player type throws.
    /// </summary>
    protected MatchTouchSourceId ToMatchTouchSourceId(PlayerType playerType)
    {
        switch (playerType)
        {
            case PlayerType.Human:
                return MatchTouchSourceId.Screen;
            case PlayerType.Computer:
                return MatchTouchSourceId.Generator;
            default:
                throw new InvalidOperationException("Cannot convert Player Type to Match Touch Source Id.");
        }
    }

    protected void StartUpdateInternalMessageTransciever()
    {
        StartCoroutine(UpdateInternalMessageTranscieverCoroutine());
    }

    /// <summary>
    /// Pumps the internal message transceiver every 0.15 s in an endless loop that lasts as long as
    /// this behaviour.
    /// </summary>
    protected IEnumerator UpdateInternalMessageTranscieverCoroutine()
    {
        while (true)
        {
            MatchMessageTranscieverProvider.Instance.ImtBasedMatchMessageTransciever.InternalMessageTransciever.Update();
            yield return new WaitForSeconds(0.15f);
        }

    }
    protected void ShakeCameraOnGoal()
    {
        StartCoroutine(ShakeCameraOnGoalCoroutine());
    }

    /// <summary>
    /// Over one second, the damping falls from 1 to 0 as 1 - t². Zoom oscillates at 2 cycles per
    /// second with amplitude 0.27 and roll at 6 cycles per second with amplitude 1.8 degrees, both
    /// read from the sine table. At t = 0.1 the damping is 0.99, the zoom index is 6 and the zoom
    /// offset about +0.254. The roll index is 18 and the angle offset about -1.05°.
    /// </summary>
    protected IEnumerator ShakeCameraOnGoalCoroutine()
    {
        const float amplitudeZoom = 0.03f * 9;
        const float amplitudeAngle = 0.2f * 9;
        const float maxTime = 1f;

        float timer = 0f;
        float initialZoom = UnityEngine.Camera.main.orthographicSize;
        Quaternion initialRotation = UnityEngine.Camera.main.transform.rotation;
        while (timer <= maxTime)
        {
            var dampingFactor = timer / maxTime;
            dampingFactor = (1 - dampingFactor * dampingFactor);
            var zoomAngle = 2 * Mathf.PI * timer * 2;
            var rotAngAngle = 2 * Mathf.PI * timer * 6;
            int discreteZoomAngle = (int)(SinValueCacheSize * zoomAngle / (2 * Mathf.PI)) % SinValueCacheSize;
            int discreteRotAngAngle = (int)(SinValueCacheSize * rotAngAngle / (2 * Mathf.PI)) % SinValueCacheSize;
            var zoom = initialZoom + dampingFactor * amplitudeZoom * _sinValuesCache[discreteZoomAngle];
            var rotAng = initialRotation.eulerAngles.z + dampingFactor * amplitudeAngle * _sinValuesCache[discreteRotAngAngle];
            Quaternion rotation = Quaternion.AngleAxis(rotAng, Vector3.forward);

            UnityEngine.Camera.main.orthographicSize = zoom;
            UnityEngine.Camera.main.transform.rotation = rotation;
            timer += Time.deltaTime;
            yield return null;
        }
        // The last loop frame can still leave a small damped offset. The starting zoom and a pure
        // z rotation at the starting angle are therefore set explicitly.
        UnityEngine.Camera.main.orthographicSize = initialZoom;
        UnityEngine.Camera.main.transform.rotation = Quaternion.AngleAxis(initialRotation.eulerAngles.z, Vector3.forward);
    }

    #region Audio
    /// <summary>
    /// Plays the clip at full volume only when the match is not a demo and the sound option is on.
    /// </summary>
    private void AudioPlayAndDestroy(AudioManager audioManager, AudioClip audioClip)
    {
        if (!_startMatchRequest.IsDemo && _startMatchRequest.GlobalOptions.IsSound)
        {
            audioManager.PlayAndDestroy(audioClip, 1f);
        }
    }

    private void AudioPlayRandmKickSoundAndDestroy()
    {
        // The integer Random.Range excludes its upper bound, so rand is 1, 2 or 3 and each kick
        // sound is equally likely.
        int rand = UnityEngine.Random.Range(1, 4);
        switch (rand)
        {
            case 1:
                AudioPlayAndDestroy(_ballAudioManager, kick1AudioClip);
                break;
            case 2:
                AudioPlayAndDestroy(_ballAudioManager, kick2AudioClip);
                break;
            case 3:
                AudioPlayAndDestroy(_ballAudioManager, kick3AudioClip);
                break;
        }
    }
    #endregion

    #region raising events
    /// <summary>
    /// Computes the pauses left as max minus used; for example, 3 - 1 = 2.
    /// </summary>
    protected void RaisePaused(bool pauseOwner, int maxPausedCount, int usedPauses)
    {
        RaiseEvent(Paused, new PausedEventArgs
        {
            PauseOwner = pauseOwner,
            PauseLeft = maxPausedCount - usedPauses
        });
    }
    protected void RaisePaused(bool pauseOwner, int pauseLeft)
    {
        RaiseEvent(Paused, new PausedEventArgs
        {
            PauseOwner = pauseOwner,
            PauseLeft = pauseLeft
        });
    }

    protected void RaiseResumed()
    {
        RaiseEvent(Resumed, new EventArgs());
    }

    protected void RaiseMatchStarted()
    {
        RaiseEvent(MatchStarted, new MatchStartedEventArgs()
            {
                IsFakeOnline = _startMatchRequest.IsFakeOnline,
                PlayerLeft = _matchData.PlayerLeft,
                PlayerRight = _matchData.PlayerRight
            });
    }

    protected void RaiseMatchEnded()
    {
        // When fake online, the left player is reported as a remote human on the Left side.
        // Otherwise a fresh copy of the real left player is used. Both reported players are new
        // objects carrying the hit counts and scores.
        MatchPlayer opponentPlayer;
        if (_startMatchRequest.IsFakeOnline)
        {
            opponentPlayer = new MatchPlayer(CourtSide.Left, PlayerType.Human, PlayerLocation.Remote);
        }
        else
        {
            opponentPlayer = new MatchPlayer(_matchData.PlayerLeft.CourtSide, _matchData.PlayerLeft.PlayerType, _matchData.PlayerLeft.PlayerLocation);
        }
        opponentPlayer.HitCount = _matchData.PlayerLeft.HitCount;
        opponentPlayer.Score = _matchData.PlayerLeft.Score;
        var matchEndedEventArgs = new MatchEndedEventArgs()
        {
            PlayerLeft = opponentPlayer,
            PlayerRight = new MatchPlayer(_matchData.PlayerRight.CourtSide, _matchData.PlayerRight.PlayerType, _matchData.PlayerRight.PlayerLocation)
            {
                HitCount = _matchData.PlayerRight.HitCount,
                Score = _matchData.PlayerRight.Score
            },
            WallHitCount = _matchData.WallHitCount,
            MatchTime = (int)(Time.realtimeSinceStartup - _matchData.MatchBeginTime),
            LongestActionTime = (int)_matchData.LongestActionTime,
            SuperSpinCount = _ballBehaviour.SuperSpinCount
        };
        // On a network client, the two reported scores are swapped between the left and right
        // entries.
        if (_matchData.IsNetworkMatch && _networkMatchCreatorAdapter.IsClient)
        {
            matchEndedEventArgs.PlayerLeft.Score = _matchData.PlayerRight.Score;
            matchEndedEventArgs.PlayerRight.Score = _matchData.PlayerLeft.Score;
        }
        RaiseEvent(MatchEnded, matchEndedEventArgs);
    }

    /// <summary>
    /// The null check skips the call when there are no subscribers. The parameter holds the
    /// delegate value that was passed in, so the check and the call use the same delegate.
    /// </summary>
    protected void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, TEventArgs eventArgs) where TEventArgs : EventArgs
    {
        if (eventHandler != null)
        {
            eventHandler(this, eventArgs);
        }
    }
    #endregion
    #region material
    #region static

    /// <summary>
    /// Static and shared by all instances. It is set once by Update and never cleared, and the
    /// public static properties below return null before that first load.
    /// </summary>
    private static bool _resourcesLoaded;
    private static IDictionary<CourtSide, Dictionary<PowerupType, Sprite[][]>> _pudSprites;
    private static IDictionary<PowerupType, Material> _ballMaterials;
    private static IDictionary<string, Sprite> _flagSprites;
    public static IDictionary<CourtSide, Dictionary<PowerupType, Sprite[][]>> PudSprites
    {
        get
        {
            return _pudSprites;
        }
    }
    public static IDictionary<PowerupType, Material> BallMaterials
    {
        get
        {
            return _ballMaterials;
        }
    }
    public static IDictionary<string, Sprite> FlagSprites
    {
        get { return _flagSprites; }
    }

    /// <summary>
    /// Static sine table filled in Start and read only by the camera shake.
    /// </summary>
    private static float[] _sinValuesCache = null;
    #endregion
    #endregion

    #region networking
    /// <summary>
    /// Created in the first Update and kept for this behaviour's lifetime. The two synchronizers
    /// are components on this game object.
    /// </summary>
    private NetworkMatchCreatorAdapter _networkMatchCreatorAdapter;
    private NetworkMatchDataSynchornizer _networkMatchDataSynchronizer;
    private NetworkTransitionSynchornizer _networkTransitionSynchronizer;
    #endregion

    #region private variables
    #region game objects
    #endregion

    #region components
    /// <summary>
    /// Replaced by ResetMatchData at every start and null before the first one. The pause, resume
    /// and ball event handlers therefore need a started match.
    /// </summary>
    private MatchData _matchData;
    #endregion

    #region match state machine
    /// <summary>
    /// Replaced by ResetMatch at every start. Update drives it whenever it is non-null.
    /// </summary>
    private StateMachine _match;
    #endregion
    #endregion

    /// <summary>
    /// Set by StartMatchPreparation after validation. On a client, InitializeStateBegin may switch
    /// its player locations.
    /// </summary>
    private StartMatchRequest _startMatchRequest;
}
