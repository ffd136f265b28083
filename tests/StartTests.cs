/*
 * Start-up and navigation checks: the main menu with the demo match behind it, walking through
 * menus with escape and the quit confirmation, a menu shown again during its hide animation, debug
 * console order, and touch control of the test paddle. Tests begin from TestGame.StartMain, or
 * from TestGame.Reset followed by a new Program. The Program(true) scene holds the Pudx paddle and
 * the Ball used in the touch test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheMainMenuShowsAndTheDemoMatchPlaysBehindIt()
	{
		// A fixed seed makes the 20-second demo match repeatable.
		UnityEngine.Random.seed = 7;
		var program = TestGame.StartMain();
		var start = Program.Screen();
		Assert.Contains("menu MainMenu:", start);
		Assert.Contains("wallet: coins 0", start);

		program.Execute("wait 20");

		var ball = Engine.Objects.First(o => o.GetComponent<BallBehaviour>() != null);
		Assert.NotEqual(Vector2.zero, ball.rigidbody2D.velocity);
		var scores = Engine.Objects.Select(o => o.GetComponent<GoalPostBehaviour>()).Where(p => p != null)
			.Select(p => p.scoreObject.GetComponent<SpriteRenderer>().sprite.name).ToList();
		// After 20 s at least one goal post shows a score other than score_0, so a goal was
		// scored.
		Assert.Contains(scores, name => name != "score_0");
		// Engine.Exceptions collects anything thrown during frames, and it must be empty.
		Assert.Empty(Engine.Exceptions);
	}

	[Fact]
	public void MenusWalkForwardAndBackAndEscapeOnTheMainMenuQuits()
	{
		TestGame.Reset();
		var program = new Program(false);
		program.Execute("press MainMenu ButtonClick 0");
		Assert.StartsWith("menu Profile:", Program.Screen());
		program.Execute("press Profile OkClick");
		Assert.StartsWith("menu ChooseGame:", Program.Screen());

		program.Execute("key escape");
		Assert.StartsWith("menu Profile:", Program.Screen());
		program.Execute("key escape");
		Assert.StartsWith("menu MainMenu:", Program.Screen());
		program.Execute("key escape");
		Assert.Contains("Do you really want exit game?", Program.Screen());
		// Escape on the main menu only asks. Quitting waits for the confirmation's OK.
		Assert.False(Application.QuitRequested);

		program.Execute("press Confirmation OkClick");
		Assert.True(Application.QuitRequested);
	}

	[Fact]
	public void AMenuWithAHideAnimationShownAgainWithinItStaysShown()
	{
		var program = TestGame.StartMain();
		// The Animator gives the main menu a hide animation. The menu is shown again before that
		// animation ends, and after 0.6 s it must still be the screen.
		Engine.Find("MainMenu").AddComponent<Animator>();
		TestGame.Run(program, "press MainMenu ButtonClick 4", "press Profile OkClick", "wait 0.6");
		Assert.StartsWith("menu MainMenu:", Program.Screen());
	}

	[Fact]
	public void TaggedLogLinesReachTheDebugConsoleNewestFirst()
	{
		TestGame.StartMain();
		// "untagged" has no tag and "below threshold" uses Trace, so only "first" and "second"
		// reach the console, newest first.
		InternalDebug.Log(DebugLogLevel.Debug, DebugLogTag.UnhandledException, "first");
		InternalDebug.Log(DebugLogLevel.Debug, "untagged");
		InternalDebug.Log(DebugLogLevel.Trace, DebugLogTag.UnhandledException, "below threshold");
		InternalDebug.Log(DebugLogLevel.Error, DebugLogTag.LoadingOnlineMatchObjectsFebruary08, "second");

		Assert.Contains("console: second | first |", Program.Screen());
	}

	[Fact]
	public void ATouchMovesAndTiltsTheTestPaddleAndTheBallKeepsItsServe()
	{
		TestGame.Reset();
		var program = new Program(true);
		var paddle = Engine.Find("Pudx").rigidbody2D;
		var ball = Engine.Find("Ball").rigidbody2D;
		program.Execute("wait 0.1");
		// The serve moves the ball at (-4, 0) before any touch.
		Assert.Equal(new Vector2(-4f, 0f), ball.velocity);

		// A drag upward from 156,360 raises the paddle, and the further moves tilt it.
		program.Execute("touch 156 360");
		program.Execute("move 156 500");
		program.Execute("wait 0.2");
		Assert.True(paddle.position.y > 1f);
		program.Execute("move 230 600");
		program.Execute("move 240 610");
		Assert.True(paddle.rotation > 1f);
		// Frames in which the finger stays put report no time passed: the tilt stays a number.
		Input.SetTouches(new Touch { fingerId = 1, phase = TouchPhase.Stationary, position = new Vector2(240f, 610f), deltaTime = 0f });
		for (int i = 0; i < 3; i++)
			Engine.Frame();
		program.Execute("wait 0.1");
		Assert.False(float.IsNaN(paddle.rotation));
		program.Execute("release");

		// For 5 s after release, the ball's speed stays at or below 30.
		for (int i = 0; i < 10; i++)
		{
			program.Execute("wait 0.5");
			Assert.True(ball.velocity.magnitude <= 30f);
		}
	}
}
