/*
 * Drives the game through its console commands and screen text to check Google Play sign-in,
 * reporting and the cloud save, then reads what the platform recorded in Scores, Increments and
 * Achievements. The constructor gives each test a fresh temporary cloud-saves folder and a fixed
 * player name through environment variables, and captures the console so Printed can count the
 * platform's log lines. Dispose puts the console and the variables back and resets the game, so no
 * test can rely on state left by another. StartSignedIn is the common entry point: it starts the
 * main scene and signs in through the menu before a test body acts.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using Xunit;

/// <summary>
/// Google Play sign-in, leaderboards, achievements, high scores and the cloud save, through the
/// example scene and through SocialManager, GameGoalsManager and SaveGameManager as written.
/// </summary>
public class GooglePlayTests : IDisposable
{
	/// <summary>
	/// Kept so Dispose can put back whatever port value the environment had; the saves folder and
	/// player name are cleared instead.
	/// </summary>
	readonly string _roomPort = Environment.GetEnvironmentVariable("GAME_ROOM_PORT");
	/// <summary>
	/// A new folder for each test instance, so a cloud save file written by one test is never read
	/// by another.
	/// </summary>
	readonly string _cloud = Directory.CreateTempSubdirectory("game-cloud-").FullName;
	/// <summary>
	/// Collects all console output from the constructor onward; Printed searches it, and a test
	/// clears its buffer to count only the lines printed after that.
	/// </summary>
	readonly StringWriter _out = new StringWriter();
	readonly TextWriter _console = Console.Out;

	public GooglePlayTests()
	{
		// Set before the test body starts the game; GAME_SAVES_DIR points the cloud saves at this
		// test's folder, where GameState.sav appears.
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", "0");
		Environment.SetEnvironmentVariable("GAME_SAVES_DIR", _cloud);
		Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", "Ann Lee");
		Console.SetOut(_out);
	}

	public void Dispose()
	{
		// The console comes back first, so later output reaches the real console even if a step
		// below throws.
		Console.SetOut(_console);
		Environment.SetEnvironmentVariable("GAME_ROOM_PORT", _roomPort);
		Environment.SetEnvironmentVariable("GAME_SAVES_DIR", null);
		Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", null);
		TestGame.Reset();
	}

	static PlayGamesPlatform Play { get { return PlayGamesPlatform.Instance; } }
	static GameManager Game { get { return GameManager.Instance; } }

	/// <summary>
	/// Counts regex matches over the whole captured output, so a line printed twice counts as 2.
	/// </summary>
	int Printed(string pattern) { return Regex.Matches(_out.ToString(), pattern).Count; }

	/// <summary>
	/// Starts the main scene, with the given prefs folder if one is passed, and presses main menu
	/// button 2, which starts an interactive sign-in; the 0.1 s wait lets the platform's callback
	/// finish, so the caller starts signed in.
	/// </summary>
	static Program StartSignedIn(string prefs = null)
	{
		var program = TestGame.StartMain(prefs);
		TestGame.Find<MainMenuControllerBehaviour>("MainMenu").ButtonClick(2);
		program.Execute("wait 0.1");
		return program;
	}

	[Fact]
	public void SignInFromTheMenusThenAWonMatchIsSavedAndReportedHalfASecondLater()
	{
		var program = TestGame.StartMain();
		Assert.False(Game.Social.IsAuthenticated);
		var menu = TestGame.Find<MainMenuControllerBehaviour>("MainMenu");
		// Button 2 starts the sign-in and button 3 is pressed while it is still running, so the
		// Loading menu shows; the counts below prove that only one sign-in took place.
		menu.ButtonClick(2);
		menu.ButtonClick(3);
		Assert.Contains("menu Loading: header=\"Authenticate\" description=\"Login to Google Play Service\"", Program.Screen());

		program.Execute("wait 0.1");
		var screen = Program.Screen();
		Assert.DoesNotContain("menu Loading", screen);
		Assert.Contains("player \"Ann\"", screen);
		// Exactly one line for each: the second click started no second sign-in.
		Assert.Equal(1, Printed(@"\[play\] signed in as Ann Lee\n"));
		Assert.Equal(1, Printed(@"\[play\] leaderboards: none"));
		Assert.Equal(1, Printed(@"\[play\] achievements: YOUR_ACHIEVEMENT_ID_LOGGED_IN=100"));
		Assert.True(Game.Options.WasAuthenticated);

		program.Execute("press MainMenu ButtonClick 0");
		program.Execute("press Profile OkClick");
		program.Execute("press ChooseGame SinglePlayerClick");
		// The loop puts the ball at x -5.3, inside the left goal, whenever it moves, so every
		// serve becomes a point for the right side until the Result menu shows; 2000 steps of 0.02
		// s is the limit.
		var ball = Engine.Objects.First(o => o.GetComponent<BallBehaviour>() != null).rigidbody2D;
		for (int i = 0; i < 2000 && !Program.Screen().Contains("menu Result"); i++)
		{
			if (ball.velocity.magnitude > 0f)
				ball.position = new Vector2(-5.3f, 0f);
			program.Execute("wait 0.02");
		}
		Assert.Contains("scoreText=\"0:10\"", Program.Screen());

		// Nothing has been reported after 0.45 s, and 0.1 s later the save and all the reports are
		// done, which puts the delay between 0.45 and 0.55 s.
		program.Execute("wait 0.45");
		Assert.Empty(Play.Scores);
		program.Execute("wait 0.1");
		Assert.True(File.Exists(Path.Combine(_cloud, "GameState.sav")));
		Assert.Equal(20, Play.Scores["LEADERBOARD_OFFLINE_HIGHSCORES_ID"]); // 10-0 on easy: 10 + 10
		// The right player's 10 goals are added to the goals achievement.
		Assert.Equal(10, Play.Increments["ACHIEVEMENT_ID_SCORE_GOALS_1K"]);
		// A 10-0 result counts as a super defeat.
		Assert.Equal(100, Play.Achievements["ACHIEVEMENT_ID_SUPPER_DEFEAT"]);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ANewerCloudSaveLoadsAtTheSilentSignInOfARestartAndAnOlderOneDoesNot()
	{
		// This folder holds the first phone's prefs, including its signed-in flag, until the
		// restart further down.
		var prefsA = Directory.CreateTempSubdirectory("game-test-").FullName;
		var program = StartSignedIn(prefsA);
		Game.Wallet.AddCoins(40);
		Game.SaveGame.SaveGameToServer();
		program.Execute("wait 0.1");
		// Writes the prefs to prefsA so that the restart below reads them back.
		PlayerPrefs.Save();

		// A second phone: the older save of the first is not loaded at sign-in; it saves its own.
		program = TestGame.StartMain();
		// This state is set before sign-in, so the 300 coins asserted after the wait show that the
		// older save of 40 coins did not replace it.
		Game.Wallet.AddCoins(300);
		Game.Options.Difficulty = "hard";
		Game.Options.IsSound = false;
		Game.Powerups.First(p => p.Type == PowerupType.Speed && p.Level == 1).Buy();
		Game.Profile.OfflineHighScore = 77;
		TestGame.Find<MainMenuControllerBehaviour>("MainMenu").ButtonClick(2);
		program.Execute("wait 0.1");
		Assert.Equal(300, Game.Wallet.Coins);
		// The second save has to be later than the first, and the second of sleep also gives this
		// device at least one second of play time, which the played-time check below needs.
		System.Threading.Thread.Sleep(1000);
		Game.SaveGame.SaveGameToServer();
		program.Execute("wait 0.1");

		// The first phone restarts: silent sign-in, no dialog, and the newer save replaces its state.
		_out.GetStringBuilder().Clear();
		program = TestGame.StartMain(prefsA);
		Assert.True(Game.Social.IsAuthenticated);
		Assert.Equal(1, Printed(@"\[play\] signed in as Ann Lee \(silent\)"));
		Assert.Equal(0, Printed(@"screen Loading"));
		program.Execute("wait 0.1");
		Assert.Equal(300, Game.Wallet.Coins);
		Assert.Equal("hard", Game.Options.Difficulty);
		Assert.False(Game.Options.IsSound);
		Assert.True(Game.Powerups.First(p => p.Type == PowerupType.Speed && p.Level == 1).IsBought);
		Assert.Equal(77, Game.Profile.OfflineHighScore);
		Assert.Contains("player \"Ann\"", Program.Screen());

		// Its next save adds its time to the played time the cloud save already holds.
		Game.SaveGame.SaveGameToServer();
		var played = TimeSpan.Zero;
		program.Execute("wait 0.1");
		// Reads the cloud save's metadata straight from the platform; the callback sets played
		// when the open completes during the next wait.
		Play.SavedGame.OpenWithAutomaticConflictResolution("GameState", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (s, m) => played = m.TotalTimePlayed);
		program.Execute("wait 0.1");
		Assert.True(played >= TimeSpan.FromSeconds(1), played.ToString());

		// Logging out signs out at once and clears the player name shown on the wallet.
		TestGame.Find<MasterControllerBehaviour>("MasterController").Logout();
		Assert.False(Game.Social.IsAuthenticated);
		Assert.Contains("player \"\"", Program.Screen());
	}

	[Fact]
	public void AfterALogoutTheSilentSignInOfARestartFailsAndTheWalletShowsNoName()
	{
		var prefs = Directory.CreateTempSubdirectory("game-test-").FullName;
		// Logging out while signed in is what makes the next start's silent sign-in fail, where
		// the test above saw it succeed.
		StartSignedIn(prefs).Execute("press MasterController Logout");
		var program = TestGame.StartMain(prefs);
		program.Execute("wait 0.1");
		Assert.Equal(1, Printed(@"\[play\] sign-in failed \(silent\)"));
		Assert.False(Game.Social.IsAuthenticated);
		Assert.Contains("player \"\"", Program.Screen());
	}

	/// <summary>
	/// A serializable type the game's saves do not use, so the binder has a type to refuse; its 999
	/// coins would show in the wallet if it were loaded.
	/// </summary>
	[Serializable]
	public class Foreign { public int Coins = 999; }

	[Fact]
	public void TheSavedGameBinderRefusesAForeignTypeAndTheStateStays()
	{
		var stream = new MemoryStream();
		new BinaryFormatter().Serialize(stream, new Foreign());
		File.WriteAllBytes(Path.Combine(_cloud, "GameState.sav"), stream.ToArray());
		// Dated an hour ahead so the file counts as newer than the local state, and sign-in tries
		// to load it.
		File.SetLastWriteTime(Path.Combine(_cloud, "GameState.sav"), DateTime.Now.AddHours(1));

		var program = StartSignedIn();
		program.Execute("wait 0.1");
		// The wallet keeps its starting 0 and no exception escapes.
		Assert.Equal(0, Game.Wallet.Coins);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void ConcurrentSignInsMakeOnePlatformCallAndEveryWaitingCallbackRunsOnce()
	{
		var program = TestGame.StartMain();
		// Makes the platform's sign-in fail, so both waiting callbacks should get false.
		PlayGamesPlatform.SignInAvailable = false;
		int before = 0, failed = 0, succeeded = 0;
		Game.Social.BeforeAuthenticate += (s, e) => before++;
		// The second request arrives while the first is still pending and has to join it instead
		// of calling the platform again.
		Game.Social.Authenticate(r => failed += r ? 0 : 1, () => succeeded++);
		Game.Social.Authenticate(r => failed += r ? 0 : 1, false);
		program.Execute("wait 0.1");
		// before 1 means one platform call, failed 2 means both callbacks saw false, and succeeded
		// 0 means the first request's success action never ran.
		Assert.Equal(new[] { 1, 2, 0 }, new[] { before, failed, succeeded });
		Assert.Equal(1, Printed(@"\[play\] sign-in failed"));

		// A failed attempt is over: the next request calls the platform again.
		PlayGamesPlatform.SignInAvailable = true;
		Game.Social.Authenticate(null, () => succeeded++);
		Game.Social.Authenticate(null, () => succeeded++);
		program.Execute("wait 0.1");
		// Again one platform call for two requests, and both success actions ran: before 2,
		// succeeded 2.
		Assert.Equal(new[] { 2, 2, 2 }, new[] { before, failed, succeeded });

		// Signed in: the callback runs at once, without a platform call.
		Game.Social.Authenticate(r => succeeded += r ? 1 : 0);
		// before stays at 2 and succeeded rises to 3 with no wait.
		Assert.Equal(new[] { 2, 3 }, new[] { before, succeeded });
		// One line in all: the immediate result above printed nothing.
		Assert.Equal(1, Printed(@"\[play\] signed in"));

		// A callback that tries again after a failed attempt gets the next attempt's result.
		Game.Social.Logout();
		PlayGamesPlatform.SignInAvailable = false;
		bool retried = false;
		// The outer callback, run with false, turns sign-in back on and asks again from inside the
		// callback; retried becomes true only if that inner request starts a fresh attempt and
		// gets its success.
		Game.Social.Authenticate(r => { PlayGamesPlatform.SignInAvailable = true; Game.Social.Authenticate(again => retried = again); });
		program.Execute("wait 0.1");
		Assert.True(retried);
		Assert.Empty(Engine.Exceptions);
	}

	/// <summary>
	/// Builds a player on a side with a score; by default a local human, which is the player whose
	/// wins count in the high-score test.
	/// </summary>
	static MatchPlayer Player(CourtSide side, int score, PlayerType type = PlayerType.Human, PlayerLocation location = PlayerLocation.Local)
	{
		return new MatchPlayer(side, type, location) { Score = score };
	}

	[Fact]
	public void HighScoresAddTheMarginAndBonusToTheStoredTotalOnlyForAWinOfTheRightPlayer()
	{
		StartSignedIn();
		// Sets the difficulty first, because the bonus that gets added depends on it, and then
		// reports the match with a null third argument.
		Action<string, MatchPlayer, MatchPlayer> report = (difficulty, left, right) =>
		{
			Game.Options.Difficulty = difficulty;
			Game.Social.ReportHighScore(left, right, null);
		};
		// The right human wins 5-2 on medium and 18 is recorded, which fits the margin of 3 plus a
		// bonus of 15.
		report("medium", Player(CourtSide.Left, 2, PlayerType.Computer), Player(CourtSide.Right, 5));
		Assert.Equal(18, Play.Scores["LEADERBOARD_OFFLINE_HIGHSCORES_ID"]);
		// 10-9 on hard and 3-1 on easy add 21 and 12 (margins 1 and 2), giving 51 in all, which
		// the profile also keeps as its offline high score.
		report("hard", Player(CourtSide.Left, 9, PlayerType.Computer), Player(CourtSide.Right, 10));
		report("easy", Player(CourtSide.Left, 1, PlayerType.Computer), Player(CourtSide.Right, 3));
		Assert.Equal(18 + 21 + 12, Play.Scores["LEADERBOARD_OFFLINE_HIGHSCORES_ID"]);
		Assert.Equal(51, Game.Profile.OfflineHighScore);

		// A loss of the right player and a win of a left human both add nothing, so the total
		// stays 51.
		report("easy", Player(CourtSide.Left, 10, PlayerType.Computer), Player(CourtSide.Right, 3));
		report("easy", Player(CourtSide.Left, 3), Player(CourtSide.Right, 10));
		Assert.Equal(51, Game.Profile.OfflineHighScore);

		// Against a remote player the online leaderboard and profile total are used instead: the
		// 7-3 win counts 14, the 3-7 loss adds nothing, and the offline total stays 51.
		report("hard", Player(CourtSide.Left, 3, location: PlayerLocation.Remote), Player(CourtSide.Right, 7));
		report("hard", Player(CourtSide.Left, 7, location: PlayerLocation.Remote), Player(CourtSide.Right, 3));
		Assert.Equal(14, Play.Scores["LEADERBOARD_ONLINE_HIGHSCORES_ID"]);
		Assert.Equal(14, Game.Profile.OnlineHighScore);
		Assert.Equal(51, Game.Profile.OfflineHighScore);
	}

	/// <summary>
	/// Builds a match end in which the right player is a local human and, by default, the left one
	/// is a local computer.
	/// </summary>
	static MatchEndedEventArgs Match(int left, int right, PlayerType leftType = PlayerType.Computer, PlayerLocation leftLocation = PlayerLocation.Local)
	{
		return new MatchEndedEventArgs { PlayerLeft = Player(CourtSide.Left, left, leftType, leftLocation), PlayerRight = Player(CourtSide.Right, right) };
	}

	[Fact]
	public void WinStreaksFireAtThreeFiveAndTenAndALossOrDrawStartsThemAgain()
	{
		StartSignedIn();
		var goals = Game.Goals;
		// Wins, a loss, a draw and then two more wins leave a streak of 2, below three, so no
		// streak achievement has fired yet.
		foreach (var e in new[] { Match(2, 10), Match(3, 10), Match(10, 4), Match(5, 5), Match(1, 10), Match(0, 10) })
			goals.ReportAchievementsAfterMatchEnded(e);
		Assert.False(Play.Achievements.ContainsKey("ACHIEVEMENT_ID_THREE_WIN"));
		// The goal counter gets the right player's goals from each match, 49 in all.
		Assert.Equal(10 + 10 + 4 + 5 + 10 + 10, Play.Increments["ACHIEVEMENT_ID_SCORE_GOALS_50"]);

		// Each pass adds one more win, so the streak equals wins, from 3 to 11; each achievement
		// appears at its threshold and stays.
		for (int wins = 3; wins <= 11; wins++)
		{
			goals.ReportAchievementsAfterMatchEnded(Match(6, 10));
			Assert.Equal(wins >= 3, Play.Achievements.ContainsKey("ACHIEVEMENT_ID_THREE_WIN"));
			Assert.Equal(wins >= 5, Play.Achievements.ContainsKey("ACHIEVEMENT_ID_FIVE_WIN"));
			Assert.Equal(wins >= 10, Play.Achievements.ContainsKey("ACHIEVEMENT_ID_TEN_WIN"));
		}
		// Each is printed once, even though the streak went past it.
		Assert.Equal(1, Printed(@"achievement ACHIEVEMENT_ID_THREE_WIN "));
		Assert.Equal(1, Printed(@"achievement ACHIEVEMENT_ID_TEN_WIN "));
		// Margins 8, 7, 9 and 10 are grand defeats, only 10 a super defeat; the streak's margin 4 is neither.
		Assert.Equal(4, Printed(@"achievement ACHIEVEMENT_ID_GRANG_DEFEAT_2 "));
		Assert.Equal(1, Printed(@"achievement ACHIEVEMENT_ID_SUPPER_DEFEAT "));
		// 13 easy wins: the 4 from the first six matches and the 9 from the loop.
		Assert.Equal(13, Play.Increments["ACHIEVEMENT_ID_WIN_EZ"]);

		// On hard, a win over a remote human counts toward the 10 LAN wins and a win over a local
		// human adds no hard-win increment; these two matches raise the goal counter by 10 only
		// once, to 149.
		Game.Options.Difficulty = "hard";
		goals.ReportAchievementsAfterMatchEnded(Match(6, 10, leftLocation: PlayerLocation.Remote, leftType: PlayerType.Human));
		goals.ReportAchievementsAfterMatchEnded(Match(6, 10, leftType: PlayerType.Human));
		Assert.Equal(1, Play.Increments["ACHIEVEMENT_ID_WIN_10_LAN"]);
		Assert.False(Play.Increments.ContainsKey("ACHIEVEMENT_ID_WIN_H"));
		Assert.Equal(49 + 90 + 10, Play.Increments["ACHIEVEMENT_ID_SCORE_GOALS_50"]);

		// Signed out: kept in the secure prefs, nothing reported.
		Game.Social.Logout();
		goals.ReportAchievementsAfterMatchEnded(Match(6, 10));
		// The hard win was kept as 1 in the secure prefs and not reported.
		Assert.Equal(1, SecurePlayerPrefs.GetInt("ACHIEVEMENT_ID_WIN_H", 0));
		Assert.False(Play.Increments.ContainsKey("ACHIEVEMENT_ID_WIN_H"));
	}
}
