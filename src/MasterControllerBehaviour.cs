/*
 * Coordinates the game controller, the menu controllers and the shared GameManager services by
 * subscribing to their events and routing each one to the next screen or match action. Start
 * registers menus and handlers, and the first Update then does one-time background work before
 * starting a demo match behind the main menu. Every match start goes through StartMatchPreparation
 * and a request built by the factory. Every way out of a match ends in ExitCurrentMatch, which
 * restores music, the main menu, the demo match and the wallet. Flags such as MatchInProgress,
 * _waitingForNetworkMatchConnected, _startingFakeOnline and _peersDisconnected carry state between
 * the asynchronous callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook;
using GooglePlayGames.BasicApi.Multiplayer;

using UnityEngine;

using Mathematics;

/// <summary>
/// Most members use the inspector-assigned controller fields directly, so those fields must be set
/// in the scene. Only the Initialize* methods that subscribe to events check the fields for null.
/// </summary>
public class MasterControllerBehaviour : MonoBehaviour
{
    #region Behaviours

    /// <summary>
    /// Runs the actual matches and raises the pause, match and network events handled below. Its
    /// own AudioSource carries the stadium sound that SetMatchBackgroundStadiumSoundActive mutes.
    /// </summary>
    public GameControllerBehaviour gameControllerBehaviour;

    public MainMenuControllerBehaviour mainMenuControllerBehaviour;
    public OptionsControllerBehaviour optionsControllerBehaviour;
    public PauseControllerBehaviour pauseControllerBehaviour;
    public ResultControllerBehaviour resultControllerBehaviour;
    /// <summary>
    /// A single confirmation dialog is shared by the restart, exit-game and break-online prompts.
    /// What its OK button does depends on which handler SetActiveConfirmationControllerBehaviour
    /// attached last.
    /// </summary>
    public ConfirmationControllerBehaviour restartGameControllerBehaviour;
    public ChooseGameControllerBehaviour chooseGameControllerBehaviour;
    public ProfileControllerBehaviour profileControllerBehaviour;
    /// <summary>
    /// Used for online setup progress, the no-internet message and disconnect notices. Its Hidden
    /// event gets the cancel-setup handler or the opponent-disconnected handler, depending on the
    /// current state.
    /// </summary>
    public CancelLoadingControllerBehaviour cancelLoadingControllerBehaviour;
    /// <summary>
    /// Shown only while an interactive Google Play sign-in is in progress. See
    /// Social_BeforeAuthenticate and Social_AfterAuthenticate.
    /// </summary>
    public LoadingControllerBehaviour loadingControllerBehaviour;
    public ShopControllerBehaviour shopControllerBehaviour;
    /// <summary>
    /// Hidden by StartMatchPreparation and shown again by ExitCurrentMatch, so it is only visible
    /// outside real matches.
    /// </summary>
    public WalletControllerBehaviour walletControllerBehaviour;
    public ReviewControllerBehaviour reviewControllerBehaviour;

    /// <summary>
    /// Not registered with the menu manager. It is shown only from
    /// gameControllerBehaviour_MatchStarted for remote or fake-online matches.
    /// </summary>
    public VersusControllerBehaviour versusControllerBehaviour;

    #endregion

    #region Private Variables

    private GoogleAnalyticsV3 _googleAnalytics;

    /// <summary>
    /// Builds the start request for each mode: demo, offline single player, offline multiplayer,
    /// online and fake online.
    /// </summary>
    private StartMatchRequestFactory _startMatchRequestFactory;

    /// <summary>
    /// Lets Update launch the background demo match exactly once. Later demos are started by
    /// ExitCurrentMatch.
    /// </summary>
    private bool _demoMatchStarted;
    private bool _matchInProgress;

    /// <summary>
    /// These three flags turn the matching Update blocks into one-time actions that run on the
    /// first frame.
    /// </summary>
    private bool _backgroundAuthenticationCalled;
    private bool _advertisementManagerUnityAdsCalled;
    private bool _shopManagerInitializeCalled;

    /// <summary>
    /// Counts invitations that were not auto-accepted since the inbox was last opened. The main
    /// menu shows it as a badge.
    /// </summary>
    private int _newInvitationsCounter;

    /// <summary>
    /// Seconds counted by the timeout coroutine in 0.05 steps. It is reset to zero each time
    /// WaitForMultiplayerWithAnybodyTimeout runs.
    /// </summary>
    private float _waitForMultiplayerWithAnybodyTimer;
    /// <summary>
    /// Kept so that ExitCurrentMatch can stop a pending timeout before it fires.
    /// </summary>
    private Coroutine _waitForMultiplayerWithAnybodyTimeoutCoroutine;
    /// <summary>
    /// Set when the anybody-match timeout expires while still waiting. It tells the next setup-time
    /// disconnect to start a fake online match instead of leaving to the menu.
    /// </summary>
    private bool _startingFakeOnline;

    /// <summary>
    /// Set by a disconnect event that reports peers disconnected. The next disconnect event reads
    /// it, resets it and then skips its own handling.
    /// </summary>
    private bool _peersDisconnected;

    /// <summary>
    /// True from a successful start of online setup until a connection is reported. The timeout
    /// coroutine only acts while it is still true.
    /// </summary>
    private bool _waitingForNetworkMatchConnected;
    /// <summary>
    /// Set when the invitation inbox is opened. The first setup progress or failure event consumes
    /// it.
    /// </summary>
    private bool _invitationAcceptFromInboxRequested;

    #endregion

    #region Constructors

    public MasterControllerBehaviour()
    {
        // Both fields are set in the constructor, so they are ready before Awake and Start run.
        _newInvitationsCounter = 0;

        _startMatchRequestFactory = new StartMatchRequestFactory();
    }

    #endregion

    #region Properties

    private bool MatchInProgress
    {
        get { return _matchInProgress; }
        set
        {
            // The log line rebuilds the old value as the negation of the new one. Setting true
            // twice therefore logs "False => True" both times.
            _matchInProgress = value;

            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "MatchInProgress changed " + !_matchInProgress + " => " + _matchInProgress);
        }
    }

    #endregion

    #region MonoBehaviour

    #region Unity

    /// <summary>
    /// Sets used to find which group the player's country code belongs to. The index found here
    /// selects the row of _countryGroupsMap, so both lists must keep the same order and length,
    /// which is six each.
    /// </summary>
    private static List<HashSet<string>> _countryGroups = new List<HashSet<string>>()
    {
        new HashSet<string>() { "pl", "fr", "de", "uk", "es", "it", "nl", "be", "hu", "gr", "dk", "pt", "ch", "tr", "se", "fi", "ie" },                                                                        // Europe
        new HashSet<string>() { "ru", "cn", "mn", "kp", "kr", "jp", "bd", "in", "vn", "ph", "id", "ir", "sy", "sa", "iq", "ye", "af", "np", "mm", "th", "uz", "kz", "tw", "kh", "my" },                            // Asia
        new HashSet<string>() { "au", "tl", "cx", "pg", "ab", "hm", "id" },                                                                                                                                    // Oceania
        new HashSet<string>() { "ma", "eg", "ng", "cd", "ug", "ke", "et", "za", "tz", "mg", "mz" },                                                                                                            // Africa
        new HashSet<string>() { "ca", "us", "mx", "bm", "ky", "cu", "tc" },                                                                                                                                    // North America
        new HashSet<string>() { "br", "co", "ve", "pe", "cl", "ar", "ec", "py", "bo" }                                                                                                                         // South America
    };

    /// <summary>
    /// For each group in _countryGroups, the codes from which a fake opponent's country is drawn.
    /// </summary>
    private static List<List<string>> _countryGroupsMap = new List<List<string>>()
    {
        new List<string>() { "pl", "uk", "es", "de" },
        new List<string>() { "ru", "cn", "in", "jp" },
        new List<string>() { "au", "id" },
        new List<string>() { "eg", "et", "za" },
        new List<string>() { "ca", "us", "mx" },
        new List<string>() { "br", "ar" }
    };

    void Awake()
    {
        // Hooks the log stream in Awake, before Start, so exceptions logged later reach
        // ApplicationLogCallback.
        Application.RegisterLogCallback(ApplicationLogCallback);
    }

    void Start()
    {
        // Keeps the screen on during menus and matches.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // FindObjectOfType returns the first active GoogleAnalyticsV3 in the scene. Every
        // LogScreen call below relies on this field.
        _googleAnalytics = FindObjectOfType<GoogleAnalyticsV3>();
        _googleAnalytics.StartSession();

        var backgroundAudioSource = GetComponent<AudioSource>();
        backgroundAudioSource.enabled = true;
        backgroundAudioSource.Play();

        // The sound handler is subscribed before the menus are registered. The game and menu
        // controller events are subscribed only after the menus are registered.
        InitializeGameOptionsManager();
        InitializeSocialManager();
        InitializeMenuManager();
        InitializeGameControllerBehaviour();
        InitializeMenuControllerBehaviours();
    }

    void Update()
    {
        // Unity runs every object's Start before the first Update, so these blocks run only after
        // the whole scene has initialised.
        if (_backgroundAuthenticationCalled == false)
        {
            // The invitation handler is attached exactly once, just before background sign-in is
            // attempted.
            GameManager.Instance.Social.InvitationReceived += Social_InvitationReceived;

            _backgroundAuthenticationCalled = true;

            BackgroundAuthenticate();

            // Runs a country lookup only when one is needed; see GetCountryCorutine.
            GetCountryCorutine();
        }

        if (_advertisementManagerUnityAdsCalled == false)
        {
            GameManager.Instance.Advertisement.LoadAdMobInterstitial();

            GameManager.Instance.Advertisement.InitializeUnityAds();

            _advertisementManagerUnityAdsCalled = true;
        }

        if (_shopManagerInitializeCalled == false)
        {
            InitializeShopManager();

            _shopManagerInitializeCalled = true;
        }

        // Escape is polled every frame. On Android this is the back button.
        HandleBackButton();

        if (_demoMatchStarted == false)
        {
            // The flag is set before the call, so the demo starts on the first frame only.
            _demoMatchStarted = true;

            StartMatchDemo();
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // A local match auto-pauses when the app goes to the background, but only if no menu
            // is showing. Real online and fake online matches are left running.
            if (GameManager.Instance.Menu.IsAnyMenuShowed() == false
                && gameControllerBehaviour.StartMatchRequest != null
                && gameControllerBehaviour.StartMatchRequest.AnyPlayer(PlayerLocation.Remote) == false
                && gameControllerBehaviour.StartMatchRequest.IsFakeOnline == false)
            {
                PauseGame();
            }
        }
    }

    #endregion

    #endregion

    #region Methods

    #region Public Methodss

    public void Logout()
    {
        GameManager.Instance.Social.Logout();
    }

    #endregion

    #region Private Methods

    #region Initialize

    private void InitializeGameOptionsManager()
    {
        // Sound changes update both the menu music and the stadium sound; see
        // Options_IsSoundChanged.
        GameManager.Instance.Options.IsSoundChanged += Options_IsSoundChanged;
    }

    /// <summary>
    /// Register unity delegate (Score, Social) for android event
    /// </summary>
    private void InitializeSocialManager()
    {
        // BeforeAuthenticate opens the loading dialog for interactive sign-in. AfterAuthenticate
        // closes it and loads the saved game on success.
        GameManager.Instance.Social.AfterAuthenticate += Social_AfterAuthenticate;
        GameManager.Instance.Social.BeforeAuthenticate += Social_BeforeAuthenticate;
    }

    private void InitializeShopManager()
    {
        // Called from the first Update rather than from Start.
        GameManager.Instance.Shop.Initialize();
    }

    private void InitializeMenuManager()
    {
        // Registration order follows the field list. versusControllerBehaviour and
        // walletControllerBehaviour are not registered.
        GameManager.Instance.Menu.RegisterMenu(mainMenuControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(optionsControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(pauseControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(resultControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(restartGameControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(chooseGameControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(profileControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(cancelLoadingControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(loadingControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(shopControllerBehaviour);
        GameManager.Instance.Menu.RegisterMenu(reviewControllerBehaviour);

        // Each registered menu is forced to initialise with true and then with false before the
        // main menu is made the active menu.
        GameManager.Instance.Menu.ForceInitializeMenus(true);
        GameManager.Instance.Menu.ForceInitializeMenus(false);

        // After startup, the main menu is the only menu set active here.
        mainMenuControllerBehaviour.IsActive = true;
    }

    private void InitializeGameControllerBehaviour()
    {
        if (gameControllerBehaviour != null)
        {
            // These handlers carry the match lifecycle and the online setup states. Every online
            // flow below depends on them.
            gameControllerBehaviour.Paused += gameControllerBehaviour_Paused;
            gameControllerBehaviour.MatchEnded += gameControllerBehaviour_MatchEnded;
            gameControllerBehaviour.MatchStarted += gameControllerBehaviour_MatchStarted;
            gameControllerBehaviour.NetworkMatchConnected += gameControllerBehaviour_NetworkMatchConnected;
            gameControllerBehaviour.NetworkMatchDisconnected += gameControllerBehaviour_NetworkMatchDisconnected;
            gameControllerBehaviour.NetworkMatchRoleAssigned += gameControllerBehaviour_NetworkMatchRoleAssigned;
            gameControllerBehaviour.NetworkMatchSetupFailed += gameControllerBehaviour_NetworkMatchSetupFailed;
            gameControllerBehaviour.NetworkMatchSetupProgressed += gameControllerBehaviour_NetworkMatchSetupProgressed;
        }
    }

    private void InitializeMenuControllerBehaviours()
    {
        // Restart and confirmation prompts have no permanent handlers. They are attached per
        // prompt in SetActiveConfirmationControllerBehaviour.
        InitializeMainMenuControllerBehaviour();
        InitializeOptionsControllerBehaviour();
        InitializePauseControllerBehaviour();
        InitializeResultControllerBehaviour();
        InitializeChooseGameControllerBehaviour();
    }

    private void InitializeMainMenuControllerBehaviour()
    {
        if (mainMenuControllerBehaviour != null)
        {
            mainMenuControllerBehaviour.MainMenuItemClicked += mainMenuControllerBehaviour_MainMenuItemClicked;
            mainMenuControllerBehaviour.Hidden += mainMenuControllerBehaviour_Hidden;
        }
    }

    private void InitializeOptionsControllerBehaviour()
    {
        if (optionsControllerBehaviour != null)
        {
            // Applies the stored sound option to the menu music at startup. The options menu has
            // no event subscriptions here.
            SetMenuBackgroundMusicActive(GameManager.Instance.Options.IsSound);
        }
    }

    private void InitializePauseControllerBehaviour()
    {
        if (pauseControllerBehaviour != null)
        {
            pauseControllerBehaviour.HomeClicked += pauseControllerBehaviour_HomeClicked;
            pauseControllerBehaviour.RestartClicked += pauseControllerBehaviour_RestartClicked;
            pauseControllerBehaviour.OptionsClicked += pauseControllerBehaviour_OptionsClicked;
            // Any close of the pause menu that raises Hidden resumes the match.
            pauseControllerBehaviour.Hidden += pauseControllerBehaviour_BackClicked;
        }
    }

    private void InitializeResultControllerBehaviour()
    {
        if (resultControllerBehaviour != null)
        {
            resultControllerBehaviour.HomeClicked += resultControllerBehaviour_HomeClicked;
            // Hidden on the results screen leaves to the main menu, the same as Home.
            resultControllerBehaviour.Hidden += resultControllerBehaviour_Hidden;
            resultControllerBehaviour.RestartClicked += resultControllerBehaviour_RestartClicked;
            resultControllerBehaviour.OptionsClicked += resultControllerBehaviour_OptionsClicked;
        }
    }

    private void InitializeChooseGameControllerBehaviour()
    {
        if (chooseGameControllerBehaviour != null)
        {
            chooseGameControllerBehaviour.SinglePlayerClicked += chooseGameControllerBehaviour_SinglePlayerClicked;
            chooseGameControllerBehaviour.MultiPlayerClicked += chooseGameControllerBehaviour_MultiPlayerClicked;
            chooseGameControllerBehaviour.FriendClicked += chooseGameControllerBehaviour_FriendClicked;
            chooseGameControllerBehaviour.AnybodyClicked += chooseGameControllerBehaviour_AnybodyClicked;
            // Hidden on the game chooser reopens the profile screen.
            chooseGameControllerBehaviour.Hidden += chooseGameControllerBehaviour_Hidden;
        }
    }

    #endregion

    #region Set delegate

    /// <summary>
    /// Do wybrania: restart/wyjście z gry i break online match 
    /// </summary>
    /// <param name="menuControllerBehaviour"></param>
    /// <param name="header"></param>
    /// <param name="description"></param>
    /// <param name="okClicked"></param>
    /// <param name="backClicked"></param>
    private void SetActiveConfirmationControllerBehaviour(MenuControllerBehaviour menuControllerBehaviour, string header, string description, EventHandler<EventArgs> okClicked = null, EventHandler<MenuEventArgs> backClicked = null)
    {
        if (okClicked != null)
        {
            // Handlers are added, not replaced. Each prompt must therefore close through a path
            // that calls SetDeactiveAllConfirmationControllerBehaviour, or an earlier action would
            // fire again on the next OK.
            restartGameControllerBehaviour.OkClicked += okClicked;
        }

        if (backClicked != null)
        {
            restartGameControllerBehaviour.Hidden += backClicked;
        }

        // A null parent is used for the in-match break prompt opened with no menu showing.
        restartGameControllerBehaviour.SetActiveWithParent(menuControllerBehaviour, header, description);
    }

    private void SetDeactiveAllConfirmationControllerBehaviour()
    {
        // Removes all three possible OK actions and the shared back handler. Removing a delegate
        // that is not attached has no effect, so this is safe to call in any state.
        restartGameControllerBehaviour.OkClicked -= restartGameControllerBehaviour_OkClicked;
        restartGameControllerBehaviour.OkClicked -= exitGameControllerBehaviour_OkClicked;
        restartGameControllerBehaviour.OkClicked -= breakOnlineMatchControllerBehaviour_OkClicked;
        restartGameControllerBehaviour.Hidden -= restartGameControllerBehaviour_BackClicked;
    }

    private void SetActiveBreakOnlineMatchBehaviour(MenuControllerBehaviour parentMenu)
    {
        // OK leaves the online match through ExitCurrentMatch. Back only detaches the prompt's
        // handlers.
        SetActiveConfirmationControllerBehaviour(parentMenu, "Sure?", "Do you really want break the game?",
            breakOnlineMatchControllerBehaviour_OkClicked,
            restartGameControllerBehaviour_BackClicked);
    }

    private void SetActiveProfileController(MenuControllerBehaviour parentMenu, EventHandler<SelectPowerupEventArgs> okClicked)
    {
        // okClicked decides what OK does on the profile screen.
        // profileControllerBehaviour_OkClicked just closes it, while
        // choosePudBeforeMatchControllerBehaviour_OkClicked opens the game chooser.
        profileControllerBehaviour.OkClicked += okClicked;
        profileControllerBehaviour.BuyMoreCoinsClicked += controllerBehaviour_BuyMoreCoinsClicked;
        profileControllerBehaviour.Hidden += profileControllerBehaviour_Hidden;

        profileControllerBehaviour.ShowWithParent(parentMenu);
    }

    /// <summary>
    /// Removes what SetActiveProfileController attached, so each call leaves one copy of each
    /// handler.
    /// </summary>
    private void SetDeactiveAllProfileController()
    {
        profileControllerBehaviour.OkClicked -= profileControllerBehaviour_OkClicked;
        profileControllerBehaviour.OkClicked -= choosePudBeforeMatchControllerBehaviour_OkClicked;
        profileControllerBehaviour.BuyMoreCoinsClicked -= controllerBehaviour_BuyMoreCoinsClicked;
        profileControllerBehaviour.Hidden -= profileControllerBehaviour_Hidden;
    }

    #endregion

    #region Start match
    private void StartMatchPreparation()
    {
        // Ustwienie ptk widoku
        SetPointOfView(CourtSide.Right);

        // The menus that can lead into a match are switched off here. Other menus are left as they
        // are.
        if (mainMenuControllerBehaviour.IsActive == true)
        {
            mainMenuControllerBehaviour.IsActive = false;
        }

        if (chooseGameControllerBehaviour.IsActive == true)
        {
            chooseGameControllerBehaviour.IsActive = false;
        }

        // Music is switched before MatchInProgress changes. Both setters also respect the global
        // sound option.
        SetMenuBackgroundMusicActive(false);
        SetMatchBackgroundStadiumSoundActive(true);

        // From here on, the sound handler and the Home and break paths treat the match as running.
        // With a match running, those paths pass matchEnded false, which makes ExitCurrentMatch
        // call BreakMatch.
        MatchInProgress = true;

        gameControllerBehaviour.SetWinnerIconInvisible();
        // The wallet stays hidden until ExitCurrentMatch shows it again.
        walletControllerBehaviour.Hide();
    }

    private void StartMatchOfflineSingleplayer()
    {
        StartMatchPreparation();

        // The single-player request gets null for the second powerup. The offline multiplayer
        // request below gets two powerups, both built from the same options.
        gameControllerBehaviour.StartMatchOffline(_startMatchRequestFactory.CreateOfflineSingleplayer(GameManager.Instance.Options, null, CreatePowerupBasedOnOptions()));
    }

    private void StartMatchOfflineMultiplayer()
    {
        StartMatchPreparation();

        gameControllerBehaviour.StartMatchOffline(_startMatchRequestFactory.CreateOfflineMultiplayer(GameManager.Instance.Options, CreatePowerupBasedOnOptions(), CreatePowerupBasedOnOptions()));
    }

    private void StartMatchOnlineMultiplayerWithAnybody(Action<bool> authenticationCallback)
    {
        // Preparation and the timeout start only when the game controller reports success (r
        // true), so the menus stay on screen if setup fails. The caller's callback receives r in
        // every case.
        gameControllerBehaviour.StartMatchOnlineWithAnybody(
            (r) =>
            {
                if (r == true)
                {
                    _waitingForNetworkMatchConnected = true;

                    StartMatchPreparation();
                    
                    WaitForMultiplayerWithAnybodyTimeout();
                }

                authenticationCallback(r);
            },
            _startMatchRequestFactory.CreateOnlineMultiplayer(GameManager.Instance.Options, CreatePowerupBasedOnOptions()));
    }

    protected void WaitForMultiplayerWithAnybodyTimeout()
    {

        // Clears any earlier fake-online decision and restarts the count. Each call starts a new
        // coroutine and overwrites the stored handle.
        _startingFakeOnline = false;

        _waitForMultiplayerWithAnybodyTimer = 0;

        _waitForMultiplayerWithAnybodyTimeoutCoroutine = StartCoroutine(WaitForMultiplayerWithAnybodyTimeoutCoroutine());
    }

    protected IEnumerator WaitForMultiplayerWithAnybodyTimeoutCoroutine()
    {
        // The timer advances 0.05 per wait, so roughly 126 waits of 0.05 s each, about 6.3 s of
        // scaled time, pass before the check below.
        while (_waitForMultiplayerWithAnybodyTimer < 6.3f)
        {
            _waitForMultiplayerWithAnybodyTimer += 0.05f;

            yield return new WaitForSeconds(0.05f);
        }

        // If a connection arrived in the meantime, the flag is already false and nothing happens.
        // Otherwise setup is cancelled with the fake-online flag set, and the disconnect handler
        // reads that flag.
        if (_waitingForNetworkMatchConnected == true)
        {
            _startingFakeOnline = true;

            gameControllerBehaviour.CancelOnlineMathPreparation(null);
        }

        yield break;

    }

    private void StartMatchOnlineMultiplayerWithFriend(Action<bool> authenticationCallback, bool asInvitedPlayer)
    {
        // Unlike the anybody path, no timeout is started. authenticationCallback may be null, as
        // it is on the inbox path.
        gameControllerBehaviour.StartMatchOnlineWithGoogleFriend(
            (r) =>
            {
                if (r == true)
                {
                    _waitingForNetworkMatchConnected = true;

                    StartMatchPreparation();
                }

                if (authenticationCallback != null)
                {
                    authenticationCallback(r);
                }
            },
            _startMatchRequestFactory.CreateOnlineMultiplayer(GameManager.Instance.Options, CreatePowerupBasedOnOptions()),
            asInvitedPlayer);
    }

    protected void StartMatchDemo()
    {
        // The demo does not call StartMatchPreparation, so menus, music, the wallet and
        // MatchInProgress keep their current state.
        SetPointOfView(CourtSide.Right);
        gameControllerBehaviour.SetWinnerIconInvisible();

        gameControllerBehaviour.StartMatchOffline(_startMatchRequestFactory.CreateDemo(GameManager.Instance.Options));
    }

    protected Powerup CreatePowerupBasedOnOptions()
    {
        // Reads the currently saved powerup type and level and returns a new Powerup on each call.
        return new Powerup(GameManager.Instance.Options.PowerupType, GameManager.Instance.Options.PowerupLevel);
    }

    #endregion

    #region Events

    /// <summary>
    /// Show pause game  window
    /// </summary>
    private void PauseGame()
    {
        // The pause window is shown only when PauseMatch returns false.
        var wasPaused = gameControllerBehaviour.PauseMatch();
        if (wasPaused == false)
        {
            ShowPauseGameWindow();
        }
    }

    private void ShowPauseGameWindow()
    {
        // If the pause object is already active, it is switched off first, so setting IsActive
        // always starts from an inactive object.
        if (pauseControllerBehaviour.gameObject.activeSelf == true)
        {
            pauseControllerBehaviour.gameObject.SetActive(false);
        }

        pauseControllerBehaviour.IsActive = true;
    }

    private void HandleBackButton()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // While any menu is showing, the back key is left to the menus themselves.
            if (GameManager.Instance.Menu.IsAnyMenuShowed() == false)
            {
                // If is breakable online match show setActiveBreakOnlineMatchBehaviour window
                if (gameControllerBehaviour.StartMatchRequest != null
                    && (gameControllerBehaviour.StartMatchRequest.AnyPlayer(PlayerLocation.Remote) == true ||
                        gameControllerBehaviour.StartMatchRequest.IsFakeOnline))
                {
                    // Online or fake-online matches get a confirmation before breaking. Local
                    // matches pause immediately.
                    SetActiveBreakOnlineMatchBehaviour(null);
                }
                else
                {
                    PauseGame();
                }
            }
        }
    }

    /// <summary>
    /// Authenticated User to Score Platform only if has ever authentication - it means users has clicked authentication button and plugin Token is valid
    /// </summary>
    protected void BackgroundAuthenticate()
    {
        // Silent sign-in (second argument true) is attempted only for users who signed in before
        // and are not signed in now.
        if (GameManager.Instance.Options.WasAuthenticated && !GameManager.Instance.Social.IsAuthenticated)
        {
            GameManager.Instance.Social.Authenticate(null, true);
        }
    }

    #endregion

    #region Event Handler methods

    #region GameControllerBehaviour

    void gameControllerBehaviour_Paused(object sender, EventArgs e)
    {
        ShowPauseGameWindow();
    }

    /// <summary>
    /// Report high score, achievement and show result.
    /// Then the user is back to main menu
    /// </summary>
    void gameControllerBehaviour_MatchEnded(object sender, MatchEndedEventArgs e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("Player left: PlayerLocation={0}, PlayerType={1}, CourtSide={2}, Score={3}",
            e.PlayerLeft.PlayerLocation,
            e.PlayerLeft.PlayerType,
            e.PlayerLeft.CourtSide,
            e.PlayerLeft.Score));

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("Player right: PlayerLocation={0}, PlayerType={1}, CourtSide={2}, Score={3}",
            e.PlayerRight.PlayerLocation,
            e.PlayerRight.PlayerType,
            e.PlayerRight.CourtSide,
            e.PlayerRight.Score));

        // The match is marked finished before the results screen opens. Home from results then
        // passes matchEnded true, and BreakMatch is skipped.
        MatchInProgress = false;

        // The counter grows by one on every match end.
        GameManager.Instance.Options.NumberOfGamesPlayedFromLastReviewRequest++;

        resultControllerBehaviour.ShowResultAndFillRecordsCoinsAndAchievement(e);

        // Example: on the third finished match the counter reaches 3, and the review prompt opens
        // over the results if the app is not rated and WasNeverClicked is false. Nothing here
        // resets the counter.
        if (GameManager.Instance.Options.IsAppRated == false && GameManager.Instance.Options.WasNeverClicked == false && GameManager.Instance.Options.NumberOfGamesPlayedFromLastReviewRequest >= 3)
        {
            reviewControllerBehaviour.ShowWithParent(resultControllerBehaviour);
        }

        // Reporting waits half a second in a coroutine, so the results screen opens first.
        StartCoroutine(ReportGameCorutine(e));
    }

    void gameControllerBehaviour_MatchStarted(object sender, MatchStartedEventArgs e)
    {
        // A real online match shows the two players' own codes, left then right.
        if (e.PlayerLeft.PlayerLocation == PlayerLocation.Remote || e.PlayerRight.PlayerLocation == PlayerLocation.Remote)
        {
            versusControllerBehaviour.Show(e.PlayerLeft.CountryCode, e.PlayerRight.CountryCode);
        }
        else if (e.IsFakeOnline == true)
        {
            // For fake online, the local player's code is taken from the right player, and the
            // opponent's code is invented below.
            var ownCountryCode = e.PlayerRight.CountryCode;
            var remoteCountryCode = default(string);

            // A null, empty, whitespace-only or "xx" code skips the choice. remoteCountryCode then
            // stays null and is passed to Show as is.
            if (string.Empty != (ownCountryCode ?? string.Empty).Trim() && ownCountryCode != "xx")
            {
                // With probability 0.33, the fake opponent gets the player's own country.
                if (Math1D.TrueWithProbability(0.33f) == true)
                {
                    remoteCountryCode = ownCountryCode;
                }
                else
                {
                    // FindIndex returns the first group whose set contains the code. Example: "fr"
                    // gives index 0, so the opponent is one of pl, uk, es or de. "id" is in two
                    // sets and resolves to the first of them.
                    var countryGroupIndex = MasterControllerBehaviour._countryGroups.FindIndex(g => g.Contains(ownCountryCode));
                    if (countryGroupIndex < 0)
                    {
                        // For a code found in no group, a group is picked at random. Random.Range
                        // with ints excludes the upper bound, so the index is 0 to 5.
                        countryGroupIndex = UnityEngine.Random.Range(0, MasterControllerBehaviour._countryGroups.Count);
                    }

                    var countryGroup = MasterControllerBehaviour._countryGroupsMap[countryGroupIndex];
                    remoteCountryCode = countryGroup[UnityEngine.Random.Range(0, countryGroup.Count)];
                }
            }

            versusControllerBehaviour.Show(remoteCountryCode, ownCountryCode);
        }
    }

    IEnumerator ReportGameCorutine(MatchEndedEventArgs e)
    {
        yield return new WaitForSeconds(0.5f);

        // Saving, the high score and achievements are reported only for a signed-in user, after
        // the delay.
        if (GameManager.Instance.Social.IsAuthenticated == true)
        {
            GameManager.Instance.SaveGame.SaveGameToServer();
            GameManager.Instance.Social.ReportHighScore(e.PlayerLeft, e.PlayerRight, null);
            GameManager.Instance.Goals.ReportAchievementsAfterMatchEnded(e);
        }
    }

    void gameControllerBehaviour_NetworkMatchSetupProgressed(object sender, NetworkMatchSetupProgressedEventArgs e)
    {
        // The loading dialog opens on the first progress event, under the main menu. Later events
        // only update its progress.
        if (cancelLoadingControllerBehaviour.IsActive == false)
        {
            cancelLoadingControllerBehaviour.ShowWithParent(mainMenuControllerBehaviour);
        }

        cancelLoadingControllerBehaviour.SetProgress("Connecting", e.OperationName, e.OperationProgress);

        // When the inbox was opened, the first progress event counts as an accepted invitation and
        // starts a friend match as the invited player.
        HandleInvitationAcceptFromInbox(true);
    }

    void gameControllerBehaviour_NetworkMatchSetupFailed(object sender, NetworkMatchSetupFailedEventArgs e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("gameControllerBehaviour_NetworkMatchSetupFailed({0})", e.Code));

        // Only this failure code changes the dialog text. Other codes are only logged.
        if (e.Code == NetworkMatchSetupFailedCode.GoogleOnRoomConnectedFailed)
        {
            cancelLoadingControllerBehaviour.SetHeader("Failed");
            cancelLoadingControllerBehaviour.SetDescription("Cannot connect with opponent. Try again.");

            // A failure clears the inbox request without starting a match.
            HandleInvitationAcceptFromInbox(false);
        }
    }

    void gameControllerBehaviour_NetworkMatchRoleAssigned(object sender, NetworkMatchRoleAssignedEventArgs e)
    {
        if (e.Role == NetworkPlayerType.Client)
        {
            // The client views the court from the left side, which rotates the view 180 degrees.
            SetPointOfView(CourtSide.Left);
        }
    }

    void gameControllerBehaviour_NetworkMatchDisconnected(object sender, NetworkMatchDisconnectedEventArgs e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "gameControllerBehaviour_NetworkMatchDisconnected - DDS: " + e.DisconnectedDuringSetup + " - RBP: " + e.RequestedByPlayer + " - PD: " + e.PeersDisconnected);

        // The previous flag is read and then reset. Example: a peers-disconnected event sets it.
        // The next event without PeersDisconnected sees true and does nothing further. A third
        // event is handled normally.
        var peersDisconnected = _peersDisconnected;
        _peersDisconnected = false;

        if (e.PeersDisconnected == true)
        {
            _peersDisconnected = true;

            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("gameControllerBehaviour_NetworkMatchDisconnected()"));

            // The pause and prompt happen only during a running match. Closing the prompt then
            // leaves through cancelLoadingControllerBehaviour_OpononentDisconnected_Hidden.
            if (MatchInProgress == true)
            {
                gameControllerBehaviour.PauseMatch();
                cancelLoadingControllerBehaviour.SetActiveWithParent(mainMenuControllerBehaviour, "Disconnected", "Your opponent is disconneted");
                // Swaps the Hidden handler, so closing the dialog exits the match instead of
                // cancelling setup.
                cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_BackClicked;
                cancelLoadingControllerBehaviour.Hidden += cancelLoadingControllerBehaviour_OpononentDisconnected_Hidden;
            }
        }
        else if (peersDisconnected == false)
        {
            if (e.DisconnectedDuringSetup == true)
            {
                // The anybody-match timeout cancelled setup, so an offline fake-online match is
                // started instead. OnNetworkMatchConnected then closes the dialog as if a
                // connection had happened.
                if (_startingFakeOnline == true)
                {
                    _startingFakeOnline = false;

                    gameControllerBehaviour.StartMatchOffline(_startMatchRequestFactory.CreateFakeOnlineMultiplayer(GameManager.Instance.Options, CreatePowerupBasedOnOptions()));
                    OnNetworkMatchConnected();
                }
                else
                {
                    // A real setup-time disconnect detaches the cancel handler and exits with
                    // becauseOfMatchSetupCancel true, so no interstitial is shown.
                    cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_BackClicked;

                    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("gameControllerBehaviour_NetworkMatchDisconnected()"));
                    ExitCurrentMatch(true, cancelLoadingControllerBehaviour, true);
                }
            }
            else
            {
                InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("gameControllerBehaviour_NetworkMatchDisconnected()"));

                if (MatchInProgress == true)
                {
                    // RequestedByPlayer false shows "You are disconnected"; true shows the
                    // opponent message.
                    var message = !e.RequestedByPlayer ? "You are disconnected" : "Your opponent is disconneted";
                    cancelLoadingControllerBehaviour.SetActiveWithParent(mainMenuControllerBehaviour, "Disconnected", message);
                }
            }
        }
    }

    void gameControllerBehaviour_NetworkMatchConnected(object sender, NetworkMatchConnectedEventArgs e)
    {
        // Clearing the flag stops the timeout coroutine from switching to fake online after a real
        // connection.
        _waitingForNetworkMatchConnected = false;

        // The achievement is reported on every successful connection.
        GameManager.Instance.Goals.ReportStandartAchievement("YOUR_ACHIEVEMENT_ID_INVITED_OR_INVITING_SOMEBODY");
        cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_BackClicked;
        cancelLoadingControllerBehaviour.IsActive = false;
    }

    protected void OnNetworkMatchConnected()
    {
        // Runs the same steps as the NetworkMatchConnected handler. It is called directly for
        // fake-online matches, which raise no network event.
        _waitingForNetworkMatchConnected = false;

        GameManager.Instance.Goals.ReportStandartAchievement("YOUR_ACHIEVEMENT_ID_INVITED_OR_INVITING_SOMEBODY");
        cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_BackClicked;
        cancelLoadingControllerBehaviour.IsActive = false;
    }


    void cancelLoadingControllerBehaviour_OpononentDisconnected_Hidden(object sender, MenuEventArgs e)
    {
        // The handler detaches itself, so it acts only once per disconnect prompt.
        cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_OpononentDisconnected_Hidden;

        // matchEnded true means BreakMatch is not called during the exit.
        ExitCurrentMatch(true, cancelLoadingControllerBehaviour);
    }

    #endregion

    #region MainMenuControllerBehaviour

    void mainMenuControllerBehaviour_MainMenuItemClicked(object sender, MainMenuItemEventArgs e)
    {
        switch (e.MainMenuItem)
        {
            case MainMenuItem.PlayGame:
                // PlayGame and Profile open the same profile screen. Only the OK handler differs:
                // here OK leads to the game chooser.
                SetActiveProfileController(mainMenuControllerBehaviour, choosePudBeforeMatchControllerBehaviour_OkClicked);
                break;
            case MainMenuItem.Options:
                optionsControllerBehaviour.ShowWithParent(mainMenuControllerBehaviour, true);
                break;
            case MainMenuItem.Leaderboards:
                _googleAnalytics.LogScreen("Leaderboards");
                GameManager.Instance.Social.ShowLeaderboard(null);
                break;
            case MainMenuItem.Achievements:
                _googleAnalytics.LogScreen("Achievements");
                GameManager.Instance.Social.ShowAchievements(null);
                break;
            case MainMenuItem.Profile:
                SetActiveProfileController(mainMenuControllerBehaviour, profileControllerBehaviour_OkClicked);
                break;
            case MainMenuItem.Invitations:
                _googleAnalytics.LogScreen("Invitations");
                ShowInvitationInbox();
                break;
            case MainMenuItem.ConnectWithFacebook:
                _googleAnalytics.LogScreen("Connect with Facebook");
                // Starts the chain FB.Init, then login, then a picture request.
                FacebookInit();
                break;
            case MainMenuItem.RemoveAds:
                _googleAnalytics.LogScreen("Remove Ads");
                GameManager.Instance.Shop.BuyRemoveAds();
                break;
        }
    }

    void mainMenuControllerBehaviour_Hidden(object sender, MenuEventArgs e)
    {
        // Closing the main menu asks whether to quit the application.
        SetActiveConfirmationControllerBehaviour(mainMenuControllerBehaviour,
            "Sure?", "Do you really want exit game?",
            exitGameControllerBehaviour_OkClicked,
            restartGameControllerBehaviour_BackClicked);
    }

    #endregion

    #region PauseControllerBehaviour

    void pauseControllerBehaviour_BackClicked(object sender, MenuEventArgs e)
    {
        gameControllerBehaviour.ResumeMatch();
    }

    void pauseControllerBehaviour_OptionsClicked(object sender, EventArgs e)
    {
        optionsControllerBehaviour.ShowWithParent(pauseControllerBehaviour, false);
    }

    void pauseControllerBehaviour_RestartClicked(object sender, EventArgs e)
    {
        SetActiveConfirmationControllerBehaviour(pauseControllerBehaviour,
            "Sure?", "Do you really want to start new game?",
            restartGameControllerBehaviour_OkClicked,
            restartGameControllerBehaviour_BackClicked);
    }

    void pauseControllerBehaviour_HomeClicked(object sender, EventArgs e)
    {
        // While the match is still running, MatchInProgress is true and matchEnded is false, so
        // ExitCurrentMatch breaks the match. After the match has ended, it does not.
        ExitCurrentMatch(!MatchInProgress, pauseControllerBehaviour);
    }

    #endregion

    #region ResultController

    void resultControllerBehaviour_OptionsClicked(object sender, EventArgs e)
    {
        optionsControllerBehaviour.ShowWithParent(resultControllerBehaviour, true);
    }

    void resultControllerBehaviour_RestartClicked(object sender, EventArgs e)
    {
        // Restarts straight from the results screen without a confirmation and without
        // StartMatchPreparation.
        resultControllerBehaviour.IsActive = false;

        gameControllerBehaviour.SetWinnerIconInvisible();
        gameControllerBehaviour.RestartMatchOffline();
    }

    void resultControllerBehaviour_HomeClicked(object sender, EventArgs e)
    {
        ExitCurrentMatch(!MatchInProgress, resultControllerBehaviour);
    }

    void resultControllerBehaviour_Hidden(object sender, MenuEventArgs e)
    {
        // Dismissing the results screen behaves exactly like Home.
        ExitCurrentMatch(!MatchInProgress, resultControllerBehaviour);
    }

    #endregion

    #region ConfirmControllerBehaviour

    void restartGameControllerBehaviour_OkClicked(object sender, EventArgs e)
    {
        // The prompt's handlers are detached before acting, so this OK does not fire again on a
        // later prompt.
        SetDeactiveAllConfirmationControllerBehaviour();

        restartGameControllerBehaviour.IsActive = false;
        gameControllerBehaviour.RestartMatchOffline();
    }

    void exitGameControllerBehaviour_OkClicked(object sender, EventArgs e)
    {
        // Handlers are detached before Application.Quit.
        SetDeactiveAllConfirmationControllerBehaviour();

        Application.Quit();
    }

    void breakOnlineMatchControllerBehaviour_OkClicked(object sender, EventArgs e)
    {
        // Detaches the cancel handler so that a later hide of the loading dialog does not cancel
        // setup.
        cancelLoadingControllerBehaviour.Hidden -= cancelLoadingControllerBehaviour_BackClicked;

        SetDeactiveAllConfirmationControllerBehaviour();

        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "breakOnlineMatchControllerBehaviour_OkClicked");
        // The confirmation dialog itself is the menu that ExitCurrentMatch deactivates.
        ExitCurrentMatch((!MatchInProgress), restartGameControllerBehaviour);
    }

    void restartGameControllerBehaviour_BackClicked(object sender, MenuEventArgs e)
    {
        // Back closes the prompt without acting. It only detaches whatever handlers were attached.
        SetDeactiveAllConfirmationControllerBehaviour();
    }

    #endregion

    #region ChooseGameControllerBehaviour

    void chooseGameControllerBehaviour_SinglePlayerClicked(object sender, MenuEventArgs e)
    {
        StartMatchOfflineSingleplayer();

        _googleAnalytics.LogScreen("Offline Game");
    }

    void chooseGameControllerBehaviour_MultiPlayerClicked(object sender, MenuEventArgs e)
    {
        StartMatchOfflineMultiplayer();

        _googleAnalytics.LogScreen("Offline Game");
    }

    void chooseGameControllerBehaviour_AnybodyClicked(object sender, MenuEventArgs e)
    {
        _googleAnalytics.LogScreen("Online Game");

        // Connectivity is checked before any online setup starts.
        var internetConnectionManager = new InternetConnectionManager();
        
        if (internetConnectionManager.IsInternetConnection() == true)
        { 
            StartMatchOnlineMultiplayerWithAnybody((r) =>
            {
                if (r == true)
                {
                    // The dialog and its cancel handler appear only after setup has started
                    // successfully. Closing the dialog then cancels setup.
                    cancelLoadingControllerBehaviour.SetActiveWithParent(chooseGameControllerBehaviour, "Connecting", "Connecting with opponent");
                    cancelLoadingControllerBehaviour.Hidden += cancelLoadingControllerBehaviour_BackClicked;
                }
            });
        }
        else
        {
            // Without a connection, an information dialog opens with no cancel handler attached.
            cancelLoadingControllerBehaviour.SetActiveWithParent(chooseGameControllerBehaviour, "Internet", "You don't have internet connection");
        }
    }

    void chooseGameControllerBehaviour_FriendClicked(object sender, MenuEventArgs e)
    {
        _googleAnalytics.LogScreen("Online Game");

        var internetConnectionManager = new InternetConnectionManager();

        if (internetConnectionManager.IsInternetConnection() == true)
        {
            StartMatchOnlineMultiplayerWithFriend((r) =>
            {
                if (r == true)
                {
                    cancelLoadingControllerBehaviour.SetActiveWithParent(chooseGameControllerBehaviour, "Connecting", "Connecting with opponent");
                    cancelLoadingControllerBehaviour.Hidden += cancelLoadingControllerBehaviour_BackClicked;
                }
            },
            false);
        }
        else
        {
            cancelLoadingControllerBehaviour.SetActiveWithParent(chooseGameControllerBehaviour, "Internet", "You don't have internet connection");
        }
    }

    void chooseGameControllerBehaviour_Hidden(object sender, MenuEventArgs e)
    {
        // Returns to the profile screen with the chooser OK handler attached again.
        SetActiveProfileController(mainMenuControllerBehaviour, choosePudBeforeMatchControllerBehaviour_OkClicked);
    }

    #endregion

    #region CancelMatchPreparation

    void cancelLoadingControllerBehaviour_BackClicked(object sender, MenuEventArgs e)
    {
        // IsBackToParent false keeps the dialog open while the cancellation runs, and the text
        // switches to "Canceling".
        e.IsBackToParent = false;
        cancelLoadingControllerBehaviour.SetHeader("Canceling");
        cancelLoadingControllerBehaviour.SetDescription("Please wait");

        gameControllerBehaviour.CancelOnlineMathPreparation(null);
    }

    #endregion

    #region ChoosePowerup

    void profileControllerBehaviour_OkClicked(object sender, SelectPowerupEventArgs e)
    {
        // Handlers are detached before Hide. If Hide raises Hidden, the second removal in
        // profileControllerBehaviour_Hidden does nothing.
        SetDeactiveAllProfileController();

        profileControllerBehaviour.Hide();
    }

    void profileControllerBehaviour_Hidden(object sender, MenuEventArgs e)
    {
        SetDeactiveAllProfileController();
    }

    void choosePudBeforeMatchControllerBehaviour_OkClicked(object sender, SelectPowerupEventArgs e)
    {
        SetDeactiveAllProfileController();

        // The game chooser opens as a child of the profile screen.
        chooseGameControllerBehaviour.ShowWithParent(profileControllerBehaviour);
    }

    void controllerBehaviour_BuyMoreCoinsClicked(object sender, EventArgs e)
    {
        // The shop's parent is whichever menu raised the event. The as cast gives null if the
        // sender is not a MenuControllerBehaviour.
        shopControllerBehaviour.ShowWithParent(sender as MenuControllerBehaviour);
    }

    #endregion

    #region ExitMatch

    private void ExitCurrentMatch(bool matchEnded, MenuControllerBehaviour menuObject, bool becauseOfMatchSetupCancel = false)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "ExitCurrentMatch(" + matchEnded + ", ..., " + becauseOfMatchSetupCancel);

        if (becauseOfMatchSetupCancel == false)
        {
            // An interstitial ad is shown on every exit except one caused by a failed or cancelled
            // online setup.
            GameManager.Instance.Advertisement.ShowAdMobInterstitial();
        }

        MatchInProgress = false;

        // A timeout left from this setup must not cancel the next one.
        if (_waitForMultiplayerWithAnybodyTimeoutCoroutine != null)
        {
            StopCoroutine(_waitForMultiplayerWithAnybodyTimeoutCoroutine);
        }

        if (matchEnded == false)
        {
            // Only an unfinished match is broken.
            gameControllerBehaviour.BreakMatch();
        }

        if (menuObject != null)
        {
            menuObject.IsActive = false;
        }

        SetMatchBackgroundStadiumSoundActive(false);
        SetMenuBackgroundMusicActive(true);

        // The main menu opens with no parent, the demo match restarts behind it and the wallet
        // reappears.
        mainMenuControllerBehaviour.ShowWithParent(null);

        StartMatchDemo();

        walletControllerBehaviour.Show();
    }

    #endregion

    #region View

    private void SetPointOfView(CourtSide playerSide)
    {
        switch (playerSide)
        {
            case CourtSide.Left:
                // CourtSide.Left rotates 180 degrees about the z axis and CourtSide.Right rotates
                // 0 degrees.
                SetMatchViewRotation(180f);
                break;
            case CourtSide.Right:
                SetMatchViewRotation(0f);
                break;
        }
    }

    private void SetMatchViewRotation(float angle)
    {
        Quaternion quaternion = Quaternion.AngleAxis(angle, Vector3.forward);
        Camera.main.transform.rotation = quaternion;

        // The same rotation goes to both the main camera and the game controller, so the two
        // always match.
        gameControllerBehaviour.SetMatchViewRotation(quaternion);
    }

    #endregion



    private void FacebookInit()
    {
        FB.Init(FacebookOnInitComplete);
    }

    private void FacebookOnInitComplete()
    {
        // Login asks for the "email" permission. The outcome is checked in LoginCallback.
        FB.Login("email", LoginCallback);
    }

    private void LoginCallback(FBResult result)
    {
        if (FB.IsLoggedIn)
        {
            // The option is assigned only inside this branch, so it is only ever set to true here.
            GameManager.Instance.Options.IsConnectedWithFacebook = FB.IsLoggedIn;

            // The picture request's reply is only logged; see FacebookApiCallBack.
            FB.API("/me/picture", HttpMethod.GET, FacebookApiCallBack);
        }
    }

    private void FacebookApiCallBack(FBResult result)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Social, result.Text);
    }

    #region Network Match

    private void Social_InvitationReceived(object sender, EventArgs<GoogleOnInvitationReceivedData> e)
    {
        // Invitations are handled in a coroutine, because the network match creator may not exist
        // yet.
        StartCoroutine(WaitWithInvitationForNetworkMatchCreatorAdapterReadyCoroutine(e.Data.Invitation, e.Data.ShouldAutoAccept));
    }

    private IEnumerator WaitWithInvitationForNetworkMatchCreatorAdapterReadyCoroutine(Invitation invitation, bool shouldAutoAccept)
    {
        // Waits one frame at a time until the game controller, its adapter and the Google match
        // creator all exist.
        while (gameControllerBehaviour == null ||
            gameControllerBehaviour.NetworkMatchCreatorAdapter == null ||
            gameControllerBehaviour.NetworkMatchCreatorAdapter.GoogleNetworkMatchCreator == null)
        {
            yield return null;
        }

        if (shouldAutoAccept == true)
        {
            var internetConnectionManager = new InternetConnectionManager();

            if (internetConnectionManager.IsInternetConnection() == true)
            {
                // An auto-accepted invitation starts a friend match as the invited player. The
                // invitation is accepted only once setup reports success.
                StartMatchOnlineMultiplayerWithFriend((r) =>
                {
                    if (r == true)
                    {
                        GooglePlayGames.PlayGamesPlatform.Instance.RealTime.AcceptInvitation(invitation.InvitationId, gameControllerBehaviour.NetworkMatchCreatorAdapter.GoogleNetworkMatchCreator);
                    }
                },
                true);
            }
            else
            {
                cancelLoadingControllerBehaviour.SetActiveWithParent(chooseGameControllerBehaviour, "Internet", "You don't have internet connection");
            }
        }
        else
        {
            // Otherwise the invitation is only counted, and the main menu badge is updated.
            _newInvitationsCounter++;

            DisplayInvitationNotification(invitation);
        }
    }

    private void DisplayInvitationNotification(Invitation invitation)
    {
        // Shows the current counter on the main menu.
        mainMenuControllerBehaviour.SetNumberOfInvitation(_newInvitationsCounter);
    }

    private void DisplayInvitationInbox()
    {
        // The counter and the request flag are set before the inbox opens.
        // HandleInvitationAcceptFromInbox reads the flag later.
        _newInvitationsCounter = 0;

        _invitationAcceptFromInboxRequested = true;

        GooglePlayGames.PlayGamesPlatform.Instance.RealTime.AcceptFromInbox(gameControllerBehaviour.NetworkMatchCreatorAdapter.GoogleNetworkMatchCreator);
    }

    private void ShowInvitationInbox()
    {
        // Opening the inbox always goes through sign-in first; only when it succeeds are the
        // badge cleared and the inbox opened.
        GameManager.Instance.Social.Authenticate((r) =>
        {
            if (r == true)
            {
                mainMenuControllerBehaviour.SetNumberOfInvitation(0);

                DisplayInvitationInbox();
            }
        },
        true);
    }

    private void HandleInvitationAcceptFromInbox(bool accepted)
    {
        // Acts only once per inbox opening, because the flag is cleared before branching.
        if (_invitationAcceptFromInboxRequested == true)
        {
            _invitationAcceptFromInboxRequested = false;

            if (accepted == true)
            {
                StartMatchOnlineMultiplayerWithFriend(null, true);
            }
        }
    }

    #endregion

    #region Audio

    void Options_IsSoundChanged(object sender, EventArgs<bool> e)
    {
        // Example: during a match with sound turned on, the menu music is muted and the stadium
        // sound plays. With sound turned off, both are muted.
        SetMenuBackgroundMusicActive(!MatchInProgress && e.Data);
        SetMatchBackgroundStadiumSoundActive(MatchInProgress && e.Data);
    }

    private void SetMenuBackgroundMusicActive(bool active)
    {
        // Muted when not active or when the sound option is off. Passing true therefore never
        // overrides a disabled sound setting.
        audio.mute = !active || !GameManager.Instance.Options.IsSound;
    }

    private void SetMatchBackgroundStadiumSoundActive(bool active)
    {
        gameControllerBehaviour.audio.mute = !active || !GameManager.Instance.Options.IsSound;
    }

    #endregion

    #region Google Play Service

    void Social_BeforeAuthenticate(object sender, AuthenticateEventArgs e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("Social_BeforeAuthenticate(IsAuthenticated = {0}, IsSilent = {1})", e.IsAuthenticated, e.IsSilent));

        // The loading dialog opens only for interactive sign-in, only when not yet signed in and
        // only if it is not already showing. Its parent is whatever menu is currently shown.
        if (!e.IsSilent && !e.IsAuthenticated && !loadingControllerBehaviour.IsActive)
        {
            loadingControllerBehaviour.SetActiveWithParent(GameManager.Instance.Menu.GetShowedMenu(), "Authenticate", "Login to Google Play Service");
        }
    }

    private void Social_AfterAuthenticate(object sender, AuthenticateEventArgs e)
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, string.Format("Social_AfterAuthenticate(IsAuthenticated = {0}, IsSilent = {1})", e.IsAuthenticated, e.IsSilent));

        if (e.IsAuthenticated == true)
        {
            // On success, the achievement and saved-game load happen for silent sign-ins too.
            GameManager.Instance.Goals.ReportStandartAchievement("YOUR_ACHIEVEMENT_ID_LOGGED_IN");
            GameManager.Instance.SaveGame.LoadSavedGameFromServer();
        }

        // Only interactive sign-ins close the dialog, matching the condition that opened it.
        if (e.IsSilent == false && loadingControllerBehaviour.IsActive == true)
        {
            loadingControllerBehaviour.Hide();
        }
    }

    #endregion

    void ApplicationLogCallback(string condition, string stackTrace, LogType type)
    {
        // Only exceptions are forwarded. The same formatted text goes to analytics, flagged true,
        // and to the error log.
        if (type == LogType.Exception)
        {
            _googleAnalytics.LogException(string.Format("{0}: {1}\n{2}", type, condition, stackTrace), true);
            InternalDebug.Log(DebugLogLevel.Error, DebugLogTag.UnhandledException, string.Format("{0}: {1}\n{2}", type, condition, stackTrace));
        }
    }

    #region Google Map

    private void GetCountryCorutine()
    {
        InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.Networking, "GetCountryCorutine(): isEnabledByUser = " + Input.location.isEnabledByUser + ", CountryCode = " + GameManager.Instance.Options.CountryCode);

        // The lookup runs only when location is enabled and no country code is stored. Once a code
        // is saved, later launches skip it.
        if (Input.location.isEnabledByUser == true
            && string.IsNullOrEmpty(GameManager.Instance.Options.CountryCode) == true)
        {

            StartCoroutine(GameManager.Instance.Geolocation.GetGeographicalCoordinatesAndSaveCountryCoroutine());
        }
    }
    #endregion

    #endregion

    #endregion

    #endregion
}
