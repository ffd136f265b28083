/*
 * Plays offline matches through the console commands of the main scene and checks the screen text,
 * the engine's objects and the game's singletons, then checks the computer-player parameters and
 * the result screen's rewards directly. Start walks the menus to a chosen game type with the
 * random seed fixed; Goal waits for a serve and then moves the ball into a goal; Private reads
 * private fields by reflection where the scene exposes no state. Touch, move and key commands act
 * as the player's input, and wait advances game time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// Offline matches through the example's scene, then the rules they rest on.
/// </summary>
public class OfflineMatchTests
{
	static Program Start(string chooseGame, string prefsFolder = null, Program program = null)
	{
		// A fixed seed makes the random choices the same from run to run.
		UnityEngine.Random.seed = 7;
		// A running program is reused when one is passed, so a test can go from the main menu to a
		// fresh match without restarting.
		program = program ?? TestGame.StartMain(prefsFolder);
		program.Execute("press MainMenu ButtonClick 0");
		program.Execute("press Profile OkClick");
		program.Execute("press ChooseGame " + chooseGame);
		// Gives the match scene half a second to start before the caller acts.
		program.Execute("wait 0.5");
		return program;
	}

	static GameObject Ball()
	{
		return Engine.Objects.First(o => o.activeInHierarchy && o.GetComponent<BallBehaviour>() != null);
	}

	static float PudY(string side)
	{
		// Paddles are clones named by side, for example PudRight(Clone); returns the world y of
		// that paddle.
		return Engine.Objects.First(o => o.name == "Pud" + side + "(Clone)").transform.position.y;
	}

	static string Score(string side)
	{
		// Reads the score from the sprite name on that side's goal post, from score_0 to score_10.
		return TestGame.Find<GoalPostBehaviour>("GoalPost" + side).scoreObject.GetComponent<SpriteRenderer>().sprite.name;
	}

	static bool Shown(string menu)
	{
		return Engine.Find(menu).activeInHierarchy;
	}

	/// <summary>During play, puts the ball into that side's goal through the physics stand-in.</summary>
	static void Goal(Program program, string side)
	{
		// Waits for the serve first; x -5.3 or 5.3 then puts the ball in that side's goal, and the
		// 0.1 s wait lets the goal register; a goal on one side scores for the other, as a later
		// test shows.
		Until(program, () => Ball().rigidbody2D.velocity.magnitude > 0);
		Ball().rigidbody2D.position = new Vector2(side == "Left" ? -5.3f : 5.3f, 0f);
		program.Execute("wait 0.1");
	}

	static T Private<T>(object target, string field)
	{
		// Reads a private instance field by name; if the field is missing, GetField returns null
		// and GetValue throws.
		return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	[Fact]
	public void SinglePlayerAgainstTheComputerPlaysToTenAndShowsTheResultAndTheReviewPrompt()
	{
		var program = Start("SinglePlayerClick");
		// With this count set, the end of this match brings up the rate-app prompt that the Until
		// below waits for.
		GameManager.Instance.Options.NumberOfGamesPlayedFromLastReviewRequest = 2;
		// The right paddle is moved once to y 1.24 and then left there; the computer on the left
		// wins 10:0.
		program.Execute("touch 1124 360");
		program.Execute("move 1124 500");
		program.Execute("wait 0.1");
		Assert.Equal(1.24f, PudY("Right"), 2);

		Until(program, () => Shown("Review"), 60);
		// Rating pays one diamond and opens one URL.
		program.Execute("press Review RateAppClick");
		Assert.Equal(1, GameManager.Instance.Wallet.Diamonds);
		Assert.Single(Application.OpenedUrls);

		var screen = Program.Screen();
		Assert.Contains("scoreText=\"10:0\"", screen);
		// 10 coins are paid, and the match length is a new time record.
		Assert.Contains("numberOfEarnedCoins=\"10\"", screen);
		Assert.Contains("<newRecordGameTime>", screen);
		Assert.Contains("GoalPostLeft: score_10 WINNER", screen);
		Assert.Equal(10, GameManager.Instance.Wallet.Coins);
		Assert.True(GameManager.Instance.Profile.GameTimeRecord > 0);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void TwoPlayersMoveTheirPaddlesWithTwoFingers()
	{
		var program = Start("MultiPlayerClick");
		// The second finger has id 2, and each finger drives the paddle on its own half: y 400
		// puts the left paddle at 0.36 and y 200 puts the right one at -1.42.
		program.Execute("touch 156 360");
		program.Execute("touch 1124 360 2");
		program.Execute("move 156 400");
		program.Execute("move 1124 200 2");
		program.Execute("wait 0.1");
		Assert.Equal(0.36f, PudY("Left"), 2);
		Assert.Equal(-1.42f, PudY("Right"), 2);

		// Both fingers up, then one finger on the right paddle: the left one stays where it was.
		program.Execute("release");
		program.Execute("release 2");
		// A new single touch starts on the right half, so only the right paddle follows it, and y
		// 500 gives 1.24 again.
		program.Execute("touch 1124 200");
		program.Execute("move 1124 500");
		program.Execute("wait 0.1");
		Assert.Equal(0.36f, PudY("Left"), 2);
		Assert.Equal(1.24f, PudY("Right"), 2);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void PauseFreezesTheBallBackResumesRestartStartsAnewAndHomeLeaves()
	{
		var program = Start("SinglePlayerClick");
		// After a goal and 2.5 s, the next serve is moving.
		Goal(program, "Right");
		program.Execute("wait 2.5");
		var velocity = Ball().rigidbody2D.velocity;
		Assert.NotEqual(Vector2.zero, velocity);

		// A tap in the middle of the screen, at 640 360, opens the pause menu.
		program.Execute("touch 640 360");
		program.Execute("release");
		program.Execute("wait 0.1");
		Assert.True(Shown("Pause"));
		var position = Ball().transform.position;
		program.Execute("wait 1");
		// The ball does not move during a second of pause.
		Assert.Equal(position, Ball().transform.position);

		program.Execute("press Pause Hide");
		// Hiding the menu restores exactly the velocity from before the pause.
		Assert.Equal(velocity, Ball().rigidbody2D.velocity);

		// Escape also opens the pause menu; restart asks first, and confirming resets both scores
		// to 0.
		program.Execute("key escape");
		program.Execute("wait 0.1");
		program.Execute("press Pause RestartClick");
		Assert.Contains("Do you really want to start new game?", Program.Screen());
		program.Execute("press Confirmation OkClick");
		program.Execute("wait 0.1");
		Assert.Equal("score_0", Score("Left"));
		Assert.Equal("score_0", Score("Right"));
		Assert.False(Shown("Pause") || Shown("Confirmation"));

		// Console output is captured only for the trip home, and the finally block restores the
		// console even if a command throws.
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try
		{
			program.Execute("key escape");
			program.Execute("wait 0.1");
			program.Execute("press Pause HomeClick");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.Contains("[ads] interstitial shown", output.ToString());
		Assert.True(Shown("MainMenu"));
		// Home returns to the main menu, where a demo match runs.
		Assert.True(TestGame.Find<GameControllerBehaviour>("GameController").StartMatchRequest.IsDemo);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void GoingToTheBackgroundPausesALocalMatchButNotTheDemo()
	{
		var program = TestGame.StartMain();
		Until(program, () => Ball().rigidbody2D.velocity.magnitude > 0);
		// In the main menu the demo keeps playing while the app is in the background: the ball
		// keeps its velocity and no pause menu shows.
		program.Execute("background");
		Assert.True(Shown("MainMenu"));
		Assert.False(Shown("Pause"));
		Assert.NotEqual(Vector2.zero, Ball().rigidbody2D.velocity);

		// The same program walks the menus to a local match, and now going to the background
		// pauses it and the ball stays still.
		program = Start("SinglePlayerClick", null, program);
		Until(program, () => Ball().rigidbody2D.velocity.magnitude > 0);
		program.Execute("background");
		Assert.True(Shown("Pause"));
		var position = Ball().transform.position;
		program.Execute("wait 1");
		Assert.Equal(position, Ball().transform.position);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void OptionsSurviveARestartMuteVibrateAndSetTheNextComputerPlayer()
	{
		// Reset returns the prefs folder, so the restart below reads the options saved here.
		var folder = TestGame.Reset();
		var program = new Program(false);
		program.Execute("wait 0.1");
		program.Execute("press MainMenu ButtonClick 1");
		// Sound goes off, vibration on and difficulty down to hard; muting shows at once on the
		// master controller's audio source.
		program.Execute("press soundToggleControl Switch");
		program.Execute("press vibrationToggleControl Switch");
		program.Execute("press difficultyPickerControl Down");
		Assert.True(Engine.Find("MasterController").GetComponent<AudioSource>().mute);

		program = TestGame.StartMain(folder);
		program.Execute("press MainMenu ButtonClick 1");
		Assert.Contains("soundToggleControl=off vibrationToggleControl=on text=\"hard\" [up] [down]", Program.Screen());
		program.Execute("key escape");
		program = Start("SinglePlayerClick", folder, program);
		// The saved options apply to the new match: its audio is muted and the computer player is
		// set to Hard.
		Assert.True(Engine.Find("GameController").GetComponent<AudioSource>().mute);
		var sources = Private<ITouchSource[]>(TestGame.Find<InputControllerBehaviour>("InputController"), "_touchSources");
		Assert.Equal(DifficultyLevel.Hard, Private<DifficultyLevel>(sources.OfType<ComputerPlayerTouchSource>().Single(), "_difficultyLevel"));

		Goal(program, "Left");
		// One vibration for the one goal; the default match in the goal test has none.
		Assert.Equal(1, Handheld.VibrateCount);
		// Muted, so no one-shot sound plays; looping sources are left out of the check.
		Assert.DoesNotContain(Engine.Objects.SelectMany(o => o.GetComponents<AudioSource>()), a => a.isPlaying && !a.loop);

		// From the pause menu the difficulty can't change; from the main menu it wraps from hard.
		program.Execute("key escape");
		program.Execute("wait 0.1");
		program.Execute("press Pause OptionsClick");
		// No [up] button, so the picker cannot change the difficulty here.
		Assert.DoesNotContain("[up]", Program.Screen());
		program.Execute("key escape");
		program.Execute("press Pause HomeClick");
		program.Execute("press MainMenu ButtonClick 1");
		// Up from hard wraps to easy, and Down goes back to hard.
		program.Execute("press difficultyPickerControl Up");
		Assert.Equal("easy", GameManager.Instance.Options.Difficulty);
		program.Execute("press difficultyPickerControl Down");
		Assert.Equal("hard", GameManager.Instance.Options.Difficulty);
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void APauseDuringTheGoalResumesTheGoalWithoutCountingItTwice()
	{
		var program = Start("MultiPlayerClick");
		// A goal in the right goal counts for the left, giving score_1; pausing and resuming
		// during the goal state must not score it again.
		Goal(program, "Right");
		Assert.Equal("score_1", Score("Left"));
		program.Execute("key escape");
		program.Execute("wait 0.5");
		program.Execute("press Pause Hide");
		program.Execute("wait 0.1");

		var match = Private<StateMachine>(TestGame.Find<GameControllerBehaviour>("GameController"), "_match");
		Assert.Equal(MatchState.Goal, match.CurrentState.Id);
		Assert.Equal("score_1", Score("Left"));
		// One more second ends the goal and moves to preparation, still at score_1.
		program.Execute("wait 1");
		Assert.Equal(MatchState.Preparation, match.CurrentState.Id);
		Assert.Equal("score_1", Score("Left"));
	}

	[Fact]
	public void YourPaddleMovingFastAsItMeetsTheBallGivesASuperSpin()
	{
		var program = Start("SinglePlayerClick");
		var ball = Ball();
		Until(program, () => ball.rigidbody2D.velocity.magnitude > 0);
		// Puts the ball at x 2.5 moving right at 6 toward the right paddle, which the finger
		// shakes between y 300 and 420 on every move, up to 60 moves, so the paddle is moving fast
		// when the two meet.
		ball.rigidbody2D.position = new Vector2(2.5f, 0f);
		ball.rigidbody2D.velocity = new Vector2(6f, 0f);
		program.Execute("touch 1124 360");
		var behaviour = ball.GetComponent<BallBehaviour>();
		for (int i = 0; i < 60 && behaviour.SuperSpinCount == 0; i++)
			program.Execute("move 1124 " + (i % 2 == 0 ? 300 : 420));
		// Exactly one super spin, because the loop stops at the first.
		Assert.Equal(1, behaviour.SuperSpinCount);
	}

	[Fact]
	public void AGoalScoresForTheOtherSideAndTheNextServeGoesToTheLoser()
	{
		var program = Start("MultiPlayerClick");
		// A ball in the left goal scores for the right, and the next serve, 2.5 s later, goes
		// left, toward the side that lost the point.
		Goal(program, "Left");
		Assert.Equal("score_0", Score("Left"));
		Assert.Equal("score_1", Score("Right"));
		program.Execute("wait 2.5");
		Assert.True(Ball().rigidbody2D.velocity.x < 0);

		Goal(program, "Right");
		Assert.Equal("score_1", Score("Left"));
		program.Execute("wait 2.5");
		Assert.True(Ball().rigidbody2D.velocity.x > 0);
		// No vibration here, unlike the options test where it is switched on.
		Assert.Equal(0, Handheld.VibrateCount);
	}

	[Fact]
	public void TheComputerPlayerGetsFasterAndSharperWithTheDifficulty()
	{
		var easy = ComputerPlayerParameters.FromDifficulty(DifficultyLevel.Easy);
		var medium = ComputerPlayerParameters.FromDifficulty(DifficultyLevel.Medium);
		var hard = ComputerPlayerParameters.FromDifficulty(DifficultyLevel.Hard);
		// Each level is faster and reacts sooner, and hard makes fewer prediction mistakes than
		// easy at most.
		Assert.True(easy.MaxVelocity < medium.MaxVelocity && medium.MaxVelocity < hard.MaxVelocity);
		Assert.True(easy.PredictionDelay > medium.PredictionDelay && medium.PredictionDelay > hard.PredictionDelay);
		Assert.True(easy.PredictionMistakeProbability.Max > hard.PredictionMistakeProbability.Max);
		// A value outside the named levels throws.
		Assert.Throws<NotSupportedException>(() => ComputerPlayerParameters.FromDifficulty((DifficultyLevel)99));

		TestGame.Reset();
		GameManager.Instance.Options.Difficulty = "hard";
		Assert.Equal(DifficultyLevel.Hard, GameManager.Instance.Options.DifficultyAsDifficultyLevel);
		// Only the exact lowercase name maps to Hard; "Hard" gives Impossible, as asserted.
		GameManager.Instance.Options.Difficulty = "Hard";
		Assert.Equal(DifficultyLevel.Impossible, GameManager.Instance.Options.DifficultyAsDifficultyLevel);
	}

	/// <summary>
	/// The right player is always a local human, and hits are set on the left player only.
	/// </summary>
	static MatchEndedEventArgs Ended(PlayerType left, PlayerLocation leftLocation, int leftScore, int rightScore, int time, int hits)
	{
		return new MatchEndedEventArgs
		{
			PlayerLeft = new MatchPlayer(CourtSide.Left, left, leftLocation) { Score = leftScore, HitCount = hits },
			PlayerRight = new MatchPlayer(CourtSide.Right, PlayerType.Human, PlayerLocation.Local) { Score = rightScore },
			MatchTime = time
		};
	}

	[Fact]
	public void TheResultPaysCoinsByOpponentMarginAndDifficultyAndMarksOnlyNewRecords()
	{
		TestGame.StartMain();
		var result = TestGame.Find<ResultControllerBehaviour>("Result");
		// All four results are on hard and add to the same wallet and profile.
		GameManager.Instance.Options.Difficulty = "hard";

		// The right player beats the computer 10-7: 53 coins, and time 40 and 12 hits are both new
		// records.
		result.ShowResultAndFillRecordsCoinsAndAchievement(Ended(PlayerType.Computer, PlayerLocation.Local, 7, 10, 40, 12));
		Assert.Equal("53", result.numberOfEarnedCoins.text);
		Assert.True(result.newRecordGameTime.gameObject.activeSelf && result.newRecordNoOfHits.gameObject.activeSelf);
		Assert.True(result.rightWinnerImage.gameObject.activeSelf);

		// The computer wins: 10 coins; time 40 only equals the record so it is not new, but 13
		// hits beats 12.
		result.ShowResultAndFillRecordsCoinsAndAchievement(Ended(PlayerType.Computer, PlayerLocation.Local, 10, 3, 40, 13));
		Assert.Equal("10", result.numberOfEarnedCoins.text);
		Assert.False(result.newRecordGameTime.gameObject.activeSelf);
		Assert.True(result.newRecordNoOfHits.gameObject.activeSelf);
		Assert.True(result.leftWinnerImage.gameObject.activeSelf);

		// Against a local human it pays 20 coins, and 41 s becomes the time record.
		result.ShowResultAndFillRecordsCoinsAndAchievement(Ended(PlayerType.Human, PlayerLocation.Local, 10, 3, 41, 0));
		Assert.Equal("20", result.numberOfEarnedCoins.text);
		// Against a remote player it pays 86 coins, and an online match shows no restart button.
		result.ShowResultAndFillRecordsCoinsAndAchievement(Ended(PlayerType.Human, PlayerLocation.Remote, 4, 10, 20, 0));
		Assert.Equal("86", result.numberOfEarnedCoins.text);
		Assert.False(result.restartButton.gameObject.activeSelf);

		// The wallet holds the sum of all four payouts, 169.
		Assert.Equal(53 + 10 + 20 + 86, GameManager.Instance.Wallet.Coins);
		Assert.Equal(41, GameManager.Instance.Profile.GameTimeRecord);
		Assert.Equal(13, GameManager.Instance.Profile.NoOfHitsRecord);
	}
}
