/*
 * Wraps the Google Play Games and Unity Social APIs for sign-in, leaderboards and achievements,
 * and re-raises game invitations as an event. Sign-in requests are serialized under one lock.
 * Callbacks that arrive while an attempt is running are queued, only the first request starts a
 * platform call, and OnAuthenticated finishes the attempt and notifies everyone queued.
 * Leaderboard and achievement screens open only after a successful sign-in. Reports are sent only
 * while the user is signed in, and high scores are added to running totals kept in the game
 * profile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SocialManager
{
    private readonly GameOptionsManager _gameOptions;
    private readonly EventRaiser _eventRaiser;
    private bool _isAuthenticateCalled;
    /// <summary>
    /// Filled while an attempt is running and emptied by OnAuthenticated; guarded by
    /// _authenticationSyncRoot.
    /// </summary>
    private List<Action<bool>> _pendingAuthenticationCallbacks;
    private object _authenticationSyncRoot;

    public SocialManager(GameOptionsManager gameOptions)
    {
        _pendingAuthenticationCallbacks = new List<Action<bool>>();
        _authenticationSyncRoot = new object();

        // The configuration must be initialized and activated before the platform instance is
        // used.
        var configuration = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
                .EnableSavedGames().WithInvitationDelegate(OnInvitationReceived).Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(configuration);
        GooglePlayGames.PlayGamesPlatform.Activate();
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

        _gameOptions = gameOptions;
        _eventRaiser = new EventRaiser();
    }

    public event EventHandler<AuthenticateEventArgs> BeforeAuthenticate;
    public event EventHandler<AuthenticateEventArgs> AfterAuthenticate;
    public event EventHandler<AuthenticateEventArgs> LoggedOut;
    public event EventHandler<EventArgs<GoogleOnInvitationReceivedData>> InvitationReceived;

    public bool IsAuthenticated
    {
        get { return Social.localUser != null && Social.localUser.authenticated; }
    }

    /// <summary>
    /// Uses a non-silent sign-in. The success action runs after the result callback, and only on
    /// success.
    /// </summary>
    public void Authenticate(Action<bool> callback, Action successCallback)
    {
        Authenticate(result =>
        {
            if (callback != null)
            {
                callback(result);
            }

            if (result && successCallback != null)
            {
                successCallback();
            }
        });
    }

    public void Authenticate(Action<bool> callback)
    {
        Authenticate(callback, false);
    }

    public void Authenticate(Action<bool> callback, bool silent)
    {
        lock (_authenticationSyncRoot)
        {
            // If the user is already signed in, the callback is answered at once with true and
            // nothing is queued.
            if (IsAuthenticated)
            {
                InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "Authenticate called / IsAuthenticated = TRUE / silent = " + silent);

                if (callback != null)
                {
                    callback(true);
                }
            }
            else
            {
                if (callback != null)
                {
                    _pendingAuthenticationCallbacks.Add(callback);
                }

                // Only the first request starts a platform call. Later requests join the queue,
                // and their silent flag is ignored, because OnAuthenticated reports the silent
                // value of the attempt that is running.
                if (!_isAuthenticateCalled)
                {
                    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "Authenticate called / IsAuthenticated = FALSE / silent = " + silent);

                    _eventRaiser.RaiseEvent(BeforeAuthenticate, new AuthenticateEventArgs(silent, IsAuthenticated));
                    _isAuthenticateCalled = true;

                    var authenticate = GetAuthenticationMethod(silent);
                    authenticate(result => OnAuthenticated(result, silent));
                }
                else
                {
                    InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "Authenticate called / ALLREADY AUTHENTICATING / silent = " + silent);
                }
            }
        }
    }

    /// <summary>
    /// Callbacks run while the lock is held. The queue is emptied before they run, so a callback
    /// that calls Authenticate on the same thread queues its own callback for the next attempt.
    /// </summary>
    protected void OnAuthenticated(bool success, bool silent)
    {
        lock (_authenticationSyncRoot)
        {
            InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.GoogleConnectionFebruary05, "OnAuthenticated called / SUCCESS = " + success.ToString().ToUpper() + " / " + IsAuthenticated.ToString().ToUpper() + " / silent = " + silent);

            // Cleared first, so the next Authenticate call can start a fresh attempt.
            _isAuthenticateCalled = false;

            // WasAuthenticated is only ever set here, never cleared, so it records that some past
            // attempt succeeded.
            if (success && !_gameOptions.WasAuthenticated)
            {
                _gameOptions.WasAuthenticated = true;
            }

            _eventRaiser.RaiseEvent(AfterAuthenticate, new AuthenticateEventArgs(silent, success));

            var callbacks = _pendingAuthenticationCallbacks.ToArray();
            // The queue is cleared before notification, so each callback runs once per attempt.
            _pendingAuthenticationCallbacks.Clear();

            foreach (var callback in callbacks)
            {
                callback(success);
            }
        }
    }

    protected Action<Action<bool>> GetAuthenticationMethod(bool silent)
    {
        return cb =>
        {
            GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(cb, silent);
        };
    }

    public void Logout()
    {
        GooglePlayGames.PlayGamesPlatform.Instance.SignOut();

        // The queue and the in-progress flag are left unchanged.
        _eventRaiser.RaiseEvent(LoggedOut, new AuthenticateEventArgs(false, false));
    }

    public void ShowLeaderboard(Action<bool> authenticationCallback)
    {
        Authenticate(
            authenticationCallback,
            () => Social.ShowLeaderboardUI());
    }

    public void ShowAchievements(Action<bool> authenticationCallback)
    {
        Authenticate(
            authenticationCallback,
            () => Social.ShowAchievementsUI());
    }

    public string GetDisplayUserName()
    {
        string result = null;

        if (Social.localUser != null)
        {
            result = Social.localUser.userName;
        }

        return result;
    }
    public Texture2D GetImage()
    {
        Texture2D result = null;

        if (Social.localUser != null)
        {
            result = Social.localUser.image;
        }

        return result;
    }

    public void ReportIncrementAchievement(string achievementId, double progress, Action<bool> callback)
    {
        // When the user is not signed in, nothing is reported and the callback is never called.
        // Progress is truncated to int, so 2.9 becomes 2.
        if (IsAuthenticated)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(achievementId, (int)progress, callback);
        }
    }

    public void ReportAchievement(string achievementId, Action<bool> callback)
    {
        if (IsAuthenticated)
        {
            // 100 marks the achievement as fully unlocked.
            Social.ReportProgress(achievementId, 100f, callback);
        }
    }

    public void ReportHighScore(MatchPlayer playerLeft, MatchPlayer playerRight, Action<bool> callback)
    {
        // A match with a remote player counts toward the online board. The margin is right score
        // minus left score, and only a win scores; 7 to 3 reports 4 + 10 = 14.
        if (playerLeft.PlayerLocation == PlayerLocation.Remote || playerRight.PlayerLocation == PlayerLocation.Remote)
        {
            int result = playerRight.Score - playerLeft.Score;

            if (result > 0)
            {
                ReportOnlineHighScore(result+10, callback);
            }
        }
        else if (playerLeft.PlayerType == PlayerType.Computer || playerRight.PlayerType == PlayerType.Computer)
        {
            int result = CalculateOfflineScore(playerRight.Score, playerLeft.Score);

            if (result > 0)
            {
                // Adds a bonus by difficulty. For example, a 7–3 win on Medium adds 4 + 15 = 19,
                // while Impossible and FakeOnline add no bonus.
                switch(GameManager.Instance.Options.DifficultyAsDifficultyLevel)
                {
                    case DifficultyLevel.Easy:

                        result += 10;
                        break;

                    case DifficultyLevel.Medium:

                        result += 15;
                        break;

                    case DifficultyLevel.Hard:

                        result += 20;
                        break;
                }

                ReportOfflineHighScore(result, callback);
            }
        }
    }

    private int CalculateOfflineScore(int myResult, int oponentResult)
    {
        return myResult - oponentResult;
    }

    private void ReportOfflineHighScore(long score, Action<bool> callback)
    {
        // The profile keeps a running total, and the board receives that total rather than this
        // match's points.
        GameManager.Instance.Profile.OfflineHighScore += score;

        ReportScore(GameManager.Instance.Profile.OfflineHighScore, "LEADERBOARD_OFFLINE_HIGHSCORES_ID", callback);
    }
    private void ReportOnlineHighScore(long score, Action<bool> callback)
    {
        GameManager.Instance.Profile.OnlineHighScore += score;

        ReportScore(GameManager.Instance.Profile.OnlineHighScore, "LEADERBOARD_ONLINE_HIGHSCORES_ID", callback);
    }
    private void ReportScore(long score, string board, Action<bool> callback)
    {
        Social.ReportScore(score, board, callback);
    }

    private void OnInvitationReceived(GooglePlayGames.BasicApi.Multiplayer.Invitation invitation, bool shouldAutoAccept)
    {
        _eventRaiser.RaiseEvent(InvitationReceived, new EventArgs<GoogleOnInvitationReceivedData>(new GoogleOnInvitationReceivedData()
            {
                Invitation = invitation,
                ShouldAutoAccept = shouldAutoAccept
            }));
    }
}
